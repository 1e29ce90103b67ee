/*
 * Tests the XML viewer form end to end by writing small XML files to a temporary directory and
 * driving the form's private controls and click handlers through reflection. Run hosts each test
 * body on its own STA thread, with a timer that records and dismisses every other open form into
 * boxes, so checks on messages come after Run returns. Get and Click reach private fields and
 * handlers, and ViewData and Search set inputs on top of them. ShownLines and Caption2 read the
 * results back. Each body must create the form inside Run, by StartViewer or Main, so Run's
 * finally can dispose it on the thread that made it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IPAStringEditor;
using xmlViewer;
using Xunit;

/// <summary>
/// Drives the real Form1 through its private controls and handlers, as a click would, on small XML
/// files written here. One class, so xunit runs the form tests one at a time.
/// </summary>
public class Form1Tests : IDisposable
{
	/// <summary>
	/// Two paragraphs, three sentences and six w elements, each with a lemm attribute, so the tests
	/// expect "2 paragraphs, 3 sentences, 6 words" and six matches for "lemm".
	/// </summary>
	private const string Sample = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<doc>"
		+ "<p><s><w lemm=\"cat\" gramm=\"N\" phon=\"kats\">Cats</w><w lemm=\"sleep\" gramm=\"V\" phon=\"sli:p\">sleep</w></s>"
		+ "<s><w lemm=\"dog\" gramm=\"N\" phon=\"dogz\">Dogs</w><w lemm=\"bark\" gramm=\"V\" phon=\"ba:k\">bark</w></s></p>"
		+ "<p><s><w lemm=\"bird\" gramm=\"N\" phon=\"b3:dz\">Birds</w><w lemm=\"sing\" gramm=\"V\" phon=\"siN\">sing</w></s></p></doc>\n";

	/// <summary>
	/// A random name under the temp path, so each test instance works in a directory of its own,
	/// which Dispose removes with everything in it.
	/// </summary>
	private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Set by StartViewer, or by the probe in the Main test, and disposed in Run's finally.
	/// </summary>
	private Form1 form;
	// "caption: message" of every modal box or dialog that the closer accepted.
	private readonly List<string> boxes = new List<string>();

	public Form1Tests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// Runs body on a thread of its own, the UI thread Windows Forms wants, with a timer that accepts
	/// every modal box or dialog that is not a Form1 (its AcceptButton, else Close). Fails after a minute
	/// instead of hanging.
	/// </summary>
	private void Run(ThreadStart body)
	{
		Exception error = null;
		// Controls, modal dialogs and the Clipboard need a single-threaded apartment, and a modal
		// dialog's message loop keeps this timer ticking while a handler waits on it.
		Thread thread = new Thread(delegate()
		{
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 100;
			closer.Tick += delegate
			{
				// ToList takes a snapshot first, because closing a form changes
				// Application.OpenForms during the loop.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
				{
					// The message is read only where the form type has this private field;
					// otherwise just the caption is kept, as in "Font: ".
					FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					boxes.Add(f.Text + ": " + (message == null ? "" : message.GetValue(f)));
					// Clicking the AcceptButton ends a dialog as an OK click would, so the handler
					// goes on with the FileName or Font preset by the test.
					if (f.AcceptButton != null)
						f.AcceptButton.PerformClick();
					else
						f.Close();
				}
			};
			closer.Start();
			try
			{
				body();
			}
			catch (Exception ex)
			{
				// The exception is kept and thrown again after Join, so xunit sees it on the test
				// thread.
				error = ex;
			}
			finally
			{
				// This runs even when the body fails, so no timer or form outlives the test.
				closer.Dispose();
				if (form != null)
					form.Dispose();
			}
		});
		thread.SetApartmentState(ApartmentState.STA);
		// As a background thread, a hung run cannot keep the test process alive after the Join
		// below times out.
		thread.IsBackground = true;
		thread.Start();
		Assert.True(thread.Join(60000), "the form test did not end within a minute");
		// The original exception stays reachable as InnerException.
		if (error != null)
			throw new Exception(error.Message, error);
	}

	private void StartViewer()
	{
		form = new Form1();
		form.Show();
	}

	private T Get<T>(string name)
	{
		// A wrong name makes GetField return null, so GetValue throws a NullReferenceException,
		// and a wrong T gives an InvalidCastException.
		return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	private void Click(string handler)
	{
		// The handler gets a null sender and EventArgs.Empty, as from a click, and any exception
		// it throws comes back wrapped in a TargetInvocationException.
		typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
	}

	private string WriteFile(string name, string text, Encoding encoding)
	{
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, text, encoding);
		return path;
	}

	private void ViewData(string path)
	{
		Get<TextBox>("textDataPath").Text = path;
		Click("btnViewData_Click");
	}

	private void Search(string text, int scope)
	{
		Get<TextBox>("textSearchString").Text = text;
		// An index into comboBox1; in these tests 0 searches the whole view, 1 the words, and 2
		// and 5 match the lemm and phon values.
		Get<ComboBox>("comboBox1").SelectedIndex = scope;
		Click("btnSearch_Click");
	}

	private string[] ShownLines()
	{
		// Trimming and dropping blank lines lets checks ignore trailing spaces and separators, so
		// "Cats sleep \r\n" compares as "Cats sleep".
		return Get<TextBox>("textBox1").Lines.Select(l => l.Trim()).Where(l => l != "").ToArray();
	}

	private string Caption2()
	{
		return Get<Label>("labelCaption2").Text;
	}

	[Fact]
	public void MainOpensTheViewerWithViewShowAndSearchOffAndExitEndsIt()
	{
		string seen = null;
		Run(delegate
		{
			// Main blocks in its message loop until the form closes, so this timer fires inside
			// that loop to inspect the form and then exit it.
			System.Windows.Forms.Timer probe = new System.Windows.Forms.Timer();
			probe.Interval = 200;
			probe.Tick += delegate
			{
				// Stopping first makes the probe run only once.
				probe.Stop();
				form = Application.OpenForms.OfType<Form1>().Single();
				// Gives the caption plus three concatenated booleans, like "XML
				// DataViewer|FalseFalseFalse".
				seen = form.Text + "|" + Get<Button>("btnViewData").Enabled + Get<GroupBox>("groupBoxShow").Enabled + Get<GroupBox>("groupBoxSearch").Enabled;
				Click("menuItemExit_Click");
			};
			probe.Start();
			// Main is private, static and without parameters, and it returns once the exit handler
			// has closed the form.
			typeof(Form1).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			probe.Dispose();
		});
		Assert.Equal("XML DataViewer|FalseFalseFalse", seen);
	}

	[Fact]
	public void ViewDataIsEnabledOnlyOnceThePathNamesAnExistingFile()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			// Setting the path text decides whether the button is enabled.
			Get<TextBox>("textDataPath").Text = Path.Combine(dir, "missing.xml");
			Assert.False(Get<Button>("btnViewData").Enabled);
			// The closer accepts the open dialog, so the handler takes this preset name.
			Get<OpenFileDialog>("openFileDialog1").FileName = path;
			Click("menuItemOpenFile_Click");
			Assert.Equal(path, Get<TextBox>("textDataPath").Text);
			Assert.True(Get<Button>("btnViewData").Enabled);
		});
	}

	[Fact]
	public void ViewDataParsesTheFileAndShowsItWithTags()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Assert.Contains("<w lemm=\"cat\" gramm=\"N\" phon=\"kats\">Cats</w>", Get<TextBox>("textBox1").Text);
			Assert.Equal("2 paragraphs, 3 sentences, 6 words in a.xml", Get<StatusBar>("statusBar1").Text);
			Assert.Equal("Finished parsing file.", Get<Label>("labelCaption1").Text);
			Assert.True(Get<GroupBox>("groupBoxShow").Enabled);
			Assert.True(Get<GroupBox>("groupBoxSearch").Enabled);
		});
		// A successful parse raises no box at all.
		Assert.Empty(boxes);
	}

	[Fact]
	public void AMalformedFileIsReportedWithItsLineAndNotShown()
	{
		string path = WriteFile("bad.xml", "<doc><p><s><w lemm=\"a\">A</w></s>\n<p></doc>\n", new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Assert.Equal("", Get<TextBox>("textBox1").Text);
			Assert.False(Get<GroupBox>("groupBoxShow").Enabled);
		});
		Assert.Single(boxes);
		Assert.StartsWith("An error found in your data: ", boxes[0]);
		Assert.Contains("bad.xml, Line No. 2, Position", boxes[0]);
	}

	[Fact]
	public void WithoutValidationTheRawTextIsShownInTheEncodingOfItsByteOrderMark()
	{
		// The non-ASCII letters, written as UTF-16 with its byte order mark, show whether the form
		// decodes the raw text by that mark.
		string text = "<doc><p><s><w lemm=\"\u00e4\">\u00c4rger</w></s></p></doc>";
		string path = WriteFile("utf16.xml", text, Encoding.Unicode);
		Run(delegate
		{
			StartViewer();
			Get<CheckBox>("chkValidateXML").Checked = false;
			ViewData(path);
			Assert.Equal(text, Get<TextBox>("textBox1").Text);
			Assert.Equal("Data unparsed.", Get<Label>("labelCaption1").Text);
			Assert.False(Get<GroupBox>("groupBoxShow").Enabled);
			Assert.False(Get<ComboBox>("comboBox1").Enabled);
			Assert.True(Get<GroupBox>("groupBoxSearch").Enabled);
		});
	}

	[Fact]
	public void RefreshSwitchesBetweenTheTaglessAndTheTaggedView()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Get<RadioButton>("rBtnWithoutTag").Checked = true;
			Click("btnRefresh_Click");
			// Each of the three sentences becomes one line of words with the tags dropped.
			Assert.Equal(new[] { "Cats sleep", "Dogs bark", "Birds sing" }, ShownLines());
			Assert.Equal("3 lines, 6 words in a.xml", Get<StatusBar>("statusBar1").Text);
			// Each line ends in "\r\n", which Windows' TextBox also takes as a line break.
			Assert.Contains("Cats sleep \r\n", Get<TextBox>("textBox1").Text);
			Get<RadioButton>("rBtnWithTag").Checked = true;
			Click("btnRefresh_Click");
			Assert.Contains("<w lemm=\"dog\" gramm=\"N\" phon=\"dogz\">Dogs</w>", Get<TextBox>("textBox1").Text);
		});
	}

	[Fact]
	public void SearchingTheWholeDocumentSelectsEachMatchInTurn()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			TextBox view = Get<TextBox>("textBox1");
			// The expected positions come from the shown text itself, so they follow whatever
			// tagged layout the form produces.
			int first = view.Text.IndexOf("lemm");
			int second = view.Text.IndexOf("lemm", first + 1);
			Search("lemm", 0);
			Assert.Equal("6 matches found", Caption2());
			Assert.Equal(first, view.SelectionStart);
			// Four is the length of "lemm".
			Assert.Equal(4, view.SelectionLength);
			Click("btnSforward_Click");
			Assert.Equal(second, view.SelectionStart);
			Click("btnSbackward_Click");
			Assert.Equal(first, view.SelectionStart);
			// At the first match, backward is disabled and forward stays enabled.
			Assert.False(Get<Button>("btnSbackward").Enabled);
			Assert.True(Get<Button>("btnSforward").Enabled);
			Get<CheckBox>("chkRegEx").Checked = true;
			Get<CheckBox>("chkIcase").Checked = true;
			// With regex and ignore-case both on, the alternation matches "Dogs" and "Birds" once
			// each; "dogz" and the lemm "dog" do not match DOGS.
			Search("DOGS|birds", 0);
			Assert.Equal("2 matches found", Caption2());
		});
	}

	[Fact]
	public void AnEmptySearchStringIsRefusedAndAMissIsReported()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Search("", 0);
			Search("zebra", 0);
			Assert.Equal("No match found.", Caption2());
		});
		// Only the empty search raises a box; the miss just sets the caption.
		Assert.Equal(new[] { "Error occurred:: Put the string to search" }, boxes);
	}

	[Fact]
	public void SearchingWordsListsTheSentencesWithEachHitMarked()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Search("Dogs", 1);
			Assert.Equal(new[] { "<Dogs> bark" }, ShownLines());
			Assert.Equal("1 matches found", Caption2());
			// The view now holds search output, so this search parses the cached tagged view.
			Search("Birds", 1);
			Assert.Equal(new[] { "<Birds> sing" }, ShownLines());
			Search("ar", 1);
			// "ar" occurs only inside "bark", so just that substring is marked.
			Assert.Equal(new[] { "Dogs b<ar>k" }, ShownLines());
		});
	}

	[Fact]
	public void SearchingAttributesMarksTheWordsWhoseAttributeMatches()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			Search("cat", 2);
			Assert.Equal(new[] { "<Cats> sleep" }, ShownLines());
			Assert.Equal("1 matches found", Caption2());
			Search("cat", 4);
			// Scope 4 finds no value "cat", so the view is empty and the count is zero.
			Assert.Empty(ShownLines());
			Assert.Equal("0 matches found", Caption2());
			Search("sli", 5);
			Assert.Equal(new[] { "Cats <sleep>" }, ShownLines());
			// The search parses the tagged view, so a DOCTYPE, an empty element and escaped values
			// must be shown as XML that parses again.
			ViewData(WriteFile("odd.xml", "<?xml version=\"1.0\"?>\n<!DOCTYPE doc>\n<doc><p><s><w lemm=\"R&amp;B\">R&amp;B</w><pb/>"
				+ "<w lemm=\"a&lt;b&quot;\">x&lt;y</w></s></p></doc>\n", new UTF8Encoding(false)));
			Search("R&B", 2);
			// The escaped values come back unescaped, and the empty pb element adds no word.
			Assert.Equal(new[] { "<R&B> x<y" }, ShownLines());
		});
	}

	[Fact]
	public void SaveWritesTheViewAsUtf8()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		string saved = Path.Combine(dir, "view.txt");
		string shown = null;
		Run(delegate
		{
			StartViewer();
			ViewData(path);
			shown = Get<TextBox>("textBox1").Text;
			Get<SaveFileDialog>("saveFileDialog1").FileName = saved;
			Click("btnSave_Click");
		});
		// The expected file is the UTF-8 preamble followed by the view's text in UTF-8.
		Assert.Equal(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(shown)), File.ReadAllBytes(saved));
		Assert.Contains(boxes, b => b.Contains("view.txt saved successfully"));
	}

	[Fact]
	public void AnEmptyViewIsNotSaved()
	{
		string saved = Path.Combine(dir, "view.txt");
		Run(delegate
		{
			StartViewer();
			Get<SaveFileDialog>("saveFileDialog1").FileName = saved;
			// Both the button and the menu item are tried, and with nothing shown neither raises a
			// box nor writes the file.
			Click("btnSave_Click");
			Click("menuItemSave_Click");
		});
		Assert.Empty(boxes);
		Assert.False(File.Exists(saved));
	}

	[Fact]
	public void SelectAllAndCopyPutTheWholeViewOnTheClipboard()
	{
		string path = WriteFile("a.xml", Sample, new UTF8Encoding(false));
		Run(delegate
		{
			StartViewer();
			// With validation off, the view holds the raw file text.
			Get<CheckBox>("chkValidateXML").Checked = false;
			ViewData(path);
			TextBox view = Get<TextBox>("textBox1");
			Click("menuItemSelectAll_Click");
			Assert.Equal(view.Text, view.SelectedText);
			Click("menuItemCopy_Click");
			Assert.Equal(view.Text, Clipboard.GetText());
		});
	}

	[Fact]
	public void TheChosenFontIsGivenToTheView()
	{
		Run(delegate
		{
			StartViewer();
			FontDialog dialog = Get<FontDialog>("fontDialog1");
			dialog.Font = new Font(FontFamily.GenericMonospace, 15f);
			Click("menuItemFont_Click");
			Assert.Equal(dialog.Font, Get<TextBox>("textBox1").Font);
		});
		// The font dialog has no msgbox_text, so only its caption is recorded.
		Assert.Equal(new[] { "Font: " }, boxes);
	}

	[Fact]
	public void AboutShowsTheSecondPartsBoxAndItsLinkIsHandedToTheSystem()
	{
		Run(delegate
		{
			StartViewer();
			Click("menuItemAbout_Click");
			// The box opened by the menu was closed by the closer, so a second instance is made
			// here to reach its link.
			AboutDialogBox about = new AboutDialogBox();
			LinkLabel link = (LinkLabel)typeof(AboutDialogBox).GetField("linklabel1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(about);
			try
			{
				typeof(AboutDialogBox).GetMethod("linklabel1_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(about, new object[] { link, new LinkLabelLinkClickedEventArgs(link.Links[0]) });
			}
			catch (TargetInvocationException ex)
			{
				// Mono here has no opener for an address: Process.Start was reached and refused it.
				Assert.IsType<Win32Exception>(ex.InnerException);
			}
			// Checked after either outcome of the call above.
			Assert.True(link.Links[0].Visited);
			about.Dispose();
		});
		Assert.Equal(new[] { "About IPA String Editor: " }, boxes);
	}
}
