/*
 * Loads an XML file named in the path box and shows it in a read-only text box, either as raw
 * text, as re-indented markup, or as plain sentences built from the text of w elements, then
 * searches the shown data. Setting the path runs validateFileName, which enables View Data; View
 * Data either reads the raw file or parses it with Validate and renders it with viewWithTags,
 * keeping the rendered markup in with_tag under the file path. Refresh switches views using the
 * wTags flag and the two per-file tables. Search first builds reg with setReg, then either runs
 * searchAll over the text box, stepped with the forward and backward buttons through textMatch and
 * matchNo, or runs dataOrientedSearch, which reparses the markup and lists only the lines that
 * hold a hit. The fields xtr, reg and wTags are shared by these methods, and each parsing method
 * opens its own reader and closes it in finally.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.Text.RegularExpressions;
using IPAStringEditor;

namespace xmlViewer
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		#region Instance Variables: Files, LocalName, etc.
		/// <summary>
		/// Set by both open dialogs and by validateFileName when the typed path exists; it is the
		/// key into with_tag and without_tag and the file every view method reads.
		/// </summary>
		private string inputFile;// これがロード時にセットされたら、既に有効
		private string outputFile;
		private Font currFont;
		/// <summary>
		/// Index into textMatch of the next match to show; after a match is selected it points one
		/// past that match.
		/// </summary>
		private int matchNo;
		/// <summary>
		/// Built by searchAll as a numeric format string such as "{0:D1}".
		/// </summary>
		private string lineHeaderFormat;
		private string lineHeader;
		private int matchLineNo;

		#endregion

		#region Variables for searching and printing

		/// <summary>
		/// Shared by Validate, both view methods and dataOrientedSearch; each assigns a new reader
		/// and closes it in its finally block.
		/// </summary>
		private XmlTextReader xtr = null;
		private StreamReader sr =null;
		private XmlValidatingReader reader = null;
		/// <summary>
		/// Cleared by ValidationCallBack and reset to true only when Validate runs with a
		/// validation type other than None.
		/// </summary>
		bool m_success = true;
		/// <summary>
		/// False at the start of every View Data press and set true only when Validate reads the
		/// whole document without an exception.
		/// </summary>
		bool valid;

		/// <summary>
		/// Per-file text caches keyed by inputFile; an empty string marks an entry as not filled,
		/// which btnRefresh tests before reusing it.
		/// </summary>
		private Hashtable with_tag;
		private Hashtable without_tag;

		/// <summary>
		/// True while the text box holds the tagged view; dataOrientedSearch sets it false because
		/// its result list replaces the view.
		/// </summary>
		private bool wTags;
		/// <summary>
		/// Rebuilt by setReg at the start of every search and used by both searchAll and
		/// dataOrientedSearch.
		/// </summary>
		private Regex reg;
		/// <summary>
		/// All matches from the last searchAll; matchPosition and matchLength are sized to its
		/// count and filled only as matches are visited.
		/// </summary>
		private MatchCollection textMatch;
		private int[] matchPosition;
		private int[] matchLength;
		private int currPosition;

		/// <summary>
		/// Paragraph, sentence and word counters reset by each view method and reported in the
		/// status bar.
		/// </summary>
		private int pNo, sNo, wNo;

		private string[] elements, attributes;

		#endregion

		#region Controls and Components


		// アプリケーション コードの部分をコメント外に移動しないでください。
		// レイアウト コードはここに移動しないでください。
		// InitializeComponent() メソッドは、'Microsoft Windows Forms デザイナ' を使用して変更できます。
		// 通常は、この方法では変更しないでください。
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnSelectFile;
		private System.Windows.Forms.Button btnViewData;
		private System.Windows.Forms.RadioButton rBtnWithoutTag;
		private System.Windows.Forms.RadioButton rBtnWithTag;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.CheckBox chkLineNo;
		private System.Windows.Forms.CheckBox chkRegEx;
		private System.Windows.Forms.CheckBox chkIcase;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.TextBox textSearchString;
		private System.Windows.Forms.CheckBox chkValidateXML;
		private System.Windows.Forms.Button btnSforward;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnSbackward;
		private System.Windows.Forms.MenuItem menuItemOpenFile;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemCopy;
		private System.Windows.Forms.MenuItem menuItemSelectAll;
		private System.Windows.Forms.MenuItem menuItemFont;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.GroupBox groupBoxTarget;
		private System.Windows.Forms.GroupBox groupBoxShow;
		private System.Windows.Forms.GroupBox groupBoxSearch;
		private System.Windows.Forms.GroupBox groupBoxAdvSearch;
		private System.Windows.Forms.TextBox textDataPath;
		private System.Windows.Forms.Label labelCaption1;
		private System.Windows.Forms.Label labelCaption3;
		private System.Windows.Forms.Label labelCaption2;
		private System.Windows.Forms.Button btnSave;

		#endregion

		/// <summary>
		/// Holds toolTip1 and is disposed together with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// The caches are created after InitializeComponent so they exist before any button can be
		/// pressed.
		/// </summary>
		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必須です。
			//
			InitializeComponent();
			CenterToScreen();
			with_tag = new Hashtable();
			without_tag = new Hashtable();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The search and show groups and the View Data button start disabled and are enabled by
		/// later steps; the combo box item texts must match the case labels in btnSearch_Click
		/// exactly, or a choice falls through to searchAll.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemOpenFile = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItemCopy = new System.Windows.Forms.MenuItem();
			this.menuItemSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItemFont = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.groupBoxTarget = new System.Windows.Forms.GroupBox();
			this.labelCaption1 = new System.Windows.Forms.Label();
			this.chkValidateXML = new System.Windows.Forms.CheckBox();
			this.btnViewData = new System.Windows.Forms.Button();
			this.btnSelectFile = new System.Windows.Forms.Button();
			this.textDataPath = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxShow = new System.Windows.Forms.GroupBox();
			this.labelCaption3 = new System.Windows.Forms.Label();
			this.rBtnWithoutTag = new System.Windows.Forms.RadioButton();
			this.rBtnWithTag = new System.Windows.Forms.RadioButton();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.groupBoxSearch = new System.Windows.Forms.GroupBox();
			this.btnSbackward = new System.Windows.Forms.Button();
			this.btnSforward = new System.Windows.Forms.Button();
			this.labelCaption2 = new System.Windows.Forms.Label();
			this.textSearchString = new System.Windows.Forms.TextBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.chkLineNo = new System.Windows.Forms.CheckBox();
			this.chkRegEx = new System.Windows.Forms.CheckBox();
			this.chkIcase = new System.Windows.Forms.CheckBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.groupBoxAdvSearch = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBoxTarget.SuspendLayout();
			this.groupBoxShow.SuspendLayout();
			this.groupBoxSearch.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.textBox1.BackColor = System.Drawing.SystemColors.Control;
			this.textBox1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(8, 240);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(480, 251);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "";
			this.textBox1.WordWrap = false;
			// 
			// fontDialog1
			// 
			this.fontDialog1.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem9,
																					  this.menuItem5,
																					  this.menuItem7});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemOpenFile,
																					  this.menuItemSave,
																					  this.menuItem3,
																					  this.menuItemExit});
			this.menuItem1.Text = "File(&F)";
			// 
			// menuItemOpenFile
			// 
			this.menuItemOpenFile.Index = 0;
			this.menuItemOpenFile.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemOpenFile.Text = "Open(&O) XML File";
			this.menuItemOpenFile.Click += new System.EventHandler(this.menuItemOpenFile_Click);
			// 
			// menuItemSave
			// 
			this.menuItemSave.Index = 1;
			this.menuItemSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemSave.Text = "Save As(&S)";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 3;
			this.menuItemExit.Text = "Exit(&X)";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItemCopy,
																					   this.menuItemSelectAll});
			this.menuItem9.Text = "Edit(&E)";
			// 
			// menuItemCopy
			// 
			this.menuItemCopy.Index = 0;
			this.menuItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuItemCopy.Text = "Copy";
			this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
			// 
			// menuItemSelectAll
			// 
			this.menuItemSelectAll.Index = 1;
			this.menuItemSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.menuItemSelectAll.Text = "Select All";
			this.menuItemSelectAll.Click += new System.EventHandler(this.menuItemSelectAll_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemFont});
			this.menuItem5.Text = "View(&V)";
			// 
			// menuItemFont
			// 
			this.menuItemFont.Index = 0;
			this.menuItemFont.Text = "Font(&F)";
			this.menuItemFont.Click += new System.EventHandler(this.menuItemFont_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 3;
			this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemAbout});
			this.menuItem7.Text = "Help(&H)";
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 0;
			this.menuItemAbout.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.menuItemAbout.Text = "About(&A)";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 491);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(496, 22);
			this.statusBar1.TabIndex = 2;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "xml";
			this.openFileDialog1.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "xml";
			this.saveFileDialog1.FileName = "doc1";
			this.saveFileDialog1.Filter = "Unicode (UTF-8) text (*.txt)|*.txt|All files (*.*)|*.*";
			// 
			// groupBoxTarget
			// 
			this.groupBoxTarget.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.labelCaption1,
																						 this.chkValidateXML,
																						 this.btnViewData,
																						 this.btnSelectFile,
																						 this.textDataPath,
																						 this.label1});
			this.groupBoxTarget.Location = new System.Drawing.Point(8, 0);
			this.groupBoxTarget.Name = "groupBoxTarget";
			this.groupBoxTarget.Size = new System.Drawing.Size(480, 80);
			this.groupBoxTarget.TabIndex = 3;
			this.groupBoxTarget.TabStop = false;
			this.groupBoxTarget.Text = "Select Target: ";
			// 
			// labelCaption1
			// 
			this.labelCaption1.Location = new System.Drawing.Point(32, 56);
			this.labelCaption1.Name = "labelCaption1";
			this.labelCaption1.Size = new System.Drawing.Size(312, 16);
			this.labelCaption1.TabIndex = 5;
			this.labelCaption1.Text = "Select XML file and press View Data-button.";
			// 
			// chkValidateXML
			// 
			this.chkValidateXML.Checked = true;
			this.chkValidateXML.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkValidateXML.Location = new System.Drawing.Point(352, 16);
			this.chkValidateXML.Name = "chkValidateXML";
			this.chkValidateXML.Size = new System.Drawing.Size(120, 16);
			this.chkValidateXML.TabIndex = 2;
			this.chkValidateXML.Text = "Validate XML first";
			// 
			// btnViewData
			// 
			this.btnViewData.Enabled = false;
			this.btnViewData.Location = new System.Drawing.Point(352, 40);
			this.btnViewData.Name = "btnViewData";
			this.btnViewData.Size = new System.Drawing.Size(120, 32);
			this.btnViewData.TabIndex = 3;
			this.btnViewData.Text = "View Data";
			this.toolTip1.SetToolTip(this.btnViewData, "Press to view the file");
			this.btnViewData.Click += new System.EventHandler(this.btnViewData_Click);
			// 
			// btnSelectFile
			// 
			this.btnSelectFile.Location = new System.Drawing.Point(280, 24);
			this.btnSelectFile.Name = "btnSelectFile";
			this.btnSelectFile.Size = new System.Drawing.Size(56, 24);
			this.btnSelectFile.TabIndex = 1;
			this.btnSelectFile.Text = "Select";
			this.toolTip1.SetToolTip(this.btnSelectFile, "Press to open file select dialog");
			this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
			// 
			// textDataPath
			// 
			this.textDataPath.Location = new System.Drawing.Point(16, 32);
			this.textDataPath.Name = "textDataPath";
			this.textDataPath.Size = new System.Drawing.Size(256, 19);
			this.textDataPath.TabIndex = 0;
			this.textDataPath.Text = "";
			this.toolTip1.SetToolTip(this.textDataPath, "Put the file path here");
			this.textDataPath.TextChanged += new System.EventHandler(this.textDataPath_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "File Path:";
			// 
			// groupBoxShow
			// 
			this.groupBoxShow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBoxShow.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.labelCaption3,
																					   this.rBtnWithoutTag,
																					   this.rBtnWithTag,
																					   this.btnRefresh});
			this.groupBoxShow.Enabled = false;
			this.groupBoxShow.Location = new System.Drawing.Point(360, 0);
			this.groupBoxShow.Name = "groupBoxShow";
			this.groupBoxShow.Size = new System.Drawing.Size(120, 152);
			this.groupBoxShow.TabIndex = 3;
			this.groupBoxShow.TabStop = false;
			this.groupBoxShow.Text = "Show:";
			// 
			// labelCaption3
			// 
			this.labelCaption3.Location = new System.Drawing.Point(8, 96);
			this.labelCaption3.Name = "labelCaption3";
			this.labelCaption3.Size = new System.Drawing.Size(104, 48);
			this.labelCaption3.TabIndex = 15;
			this.labelCaption3.Text = "Press Refresh the view -button to show with/without tags";
			this.labelCaption3.Visible = false;
			// 
			// rBtnWithoutTag
			// 
			this.rBtnWithoutTag.Location = new System.Drawing.Point(16, 32);
			this.rBtnWithoutTag.Name = "rBtnWithoutTag";
			this.rBtnWithoutTag.Size = new System.Drawing.Size(96, 16);
			this.rBtnWithoutTag.TabIndex = 13;
			this.rBtnWithoutTag.Text = "without Tags";
			this.toolTip1.SetToolTip(this.rBtnWithoutTag, "Show the data without XML tags");
			// 
			// rBtnWithTag
			// 
			this.rBtnWithTag.Checked = true;
			this.rBtnWithTag.Location = new System.Drawing.Point(16, 16);
			this.rBtnWithTag.Name = "rBtnWithTag";
			this.rBtnWithTag.Size = new System.Drawing.Size(80, 16);
			this.rBtnWithTag.TabIndex = 13;
			this.rBtnWithTag.TabStop = true;
			this.rBtnWithTag.Text = "with Tags";
			this.toolTip1.SetToolTip(this.rBtnWithTag, "Show the data with XML tags");
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(8, 56);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(104, 32);
			this.btnRefresh.TabIndex = 14;
			this.btnRefresh.Text = "Refresh the view";
			this.toolTip1.SetToolTip(this.btnRefresh, "Press to refresh the view");
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// groupBoxSearch
			// 
			this.groupBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBoxSearch.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.btnSbackward,
																						 this.btnSforward,
																						 this.labelCaption2,
																						 this.textSearchString,
																						 this.btnSearch,
																						 this.comboBox1,
																						 this.label3,
																						 this.label2,
																						 this.chkLineNo,
																						 chkRegEx,
																						 this.chkIcase,
																						 this.btnSave,
																						 this.groupBoxAdvSearch});
			this.groupBoxSearch.Enabled = false;
			this.groupBoxSearch.Name = "groupBoxSearch";
			this.groupBoxSearch.Size = new System.Drawing.Size(352, 152);
			this.groupBoxSearch.TabIndex = 4;
			this.groupBoxSearch.TabStop = false;
			this.groupBoxSearch.Text = "Search:";
			// 
			// btnSbackward
			// 
			this.btnSbackward.Enabled = false;
			this.btnSbackward.ForeColor = System.Drawing.SystemColors.WindowText;
			this.btnSbackward.Location = new System.Drawing.Point(176, 40);
			this.btnSbackward.Name = "btnSbackward";
			this.btnSbackward.Size = new System.Drawing.Size(24, 24);
			this.btnSbackward.TabIndex = 15;
			this.btnSbackward.Text = "◀";
			this.toolTip1.SetToolTip(this.btnSbackward, "Search backward");
			this.btnSbackward.Click += new System.EventHandler(this.btnSbackward_Click);
			// 
			// btnSforward
			// 
			this.btnSforward.Enabled = false;
			this.btnSforward.ForeColor = System.Drawing.SystemColors.WindowText;
			this.btnSforward.Location = new System.Drawing.Point(208, 40);
			this.btnSforward.Name = "btnSforward";
			this.btnSforward.Size = new System.Drawing.Size(24, 24);
			this.btnSforward.TabIndex = 14;
			this.btnSforward.Text = "▶";
			this.toolTip1.SetToolTip(this.btnSforward, "Search forward");
			this.btnSforward.Click += new System.EventHandler(this.btnSforward_Click);
			// 
			// labelCaption2
			// 
			this.labelCaption2.Location = new System.Drawing.Point(32, 104);
			this.labelCaption2.Name = "labelCaption2";
			this.labelCaption2.Size = new System.Drawing.Size(208, 40);
			this.labelCaption2.TabIndex = 13;
			this.labelCaption2.Text = "Input string you want to search and press Search to search. Grep and kwic result " +
				"will be stored on a separate file.";
			this.labelCaption2.Visible = false;
			// 
			// textSearchString
			// 
			this.textSearchString.Font = new System.Drawing.Font("Arial Unicode MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.textSearchString.Location = new System.Drawing.Point(16, 32);
			this.textSearchString.Name = "textSearchString";
			this.textSearchString.Size = new System.Drawing.Size(152, 29);
			this.textSearchString.TabIndex = 5;
			this.textSearchString.Text = "";
			this.toolTip1.SetToolTip(this.textSearchString, "Input search string you want to search");
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(176, 16);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(56, 24);
			this.btnSearch.TabIndex = 10;
			this.btnSearch.Text = "Search";
			this.toolTip1.SetToolTip(this.btnSearch, "Press to search");
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// comboBox1
			// 
			this.comboBox1.Enabled = false;
			this.comboBox1.ItemHeight = 12;
			this.comboBox1.Items.AddRange(new object[] {
														   "whole document",
														   "text only (words)",
														   "lemm attributes (lemma)",
														   "gramm attributes (POS, grammar notes)",

														   "phon attributes (phonetic transcription)",

														   "all attributes (include notes, or your original attributes)"});
			this.comboBox1.Location = new System.Drawing.Point(16, 80);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(216, 20);
			this.comboBox1.TabIndex = 9;
			this.comboBox1.Text = "whole document (default)";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "Search from:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Search String:";
			// 
			// chkLineNo
			// 
			this.chkLineNo.Checked = true;
			this.chkLineNo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkLineNo.Enabled = false;
			this.chkLineNo.Location = new System.Drawing.Point(248, 56);
			this.chkLineNo.Name = "chkLineNo";
			this.chkLineNo.Size = new System.Drawing.Size(96, 32);
			this.chkLineNo.TabIndex = 8;
			this.chkLineNo.Text = "Put Sentence No.";
			this.toolTip1.SetToolTip(this.chkLineNo, "Check to insert line number to the search result");
			// 
			// chkRegEx
			// 
			this.chkRegEx.Location = new System.Drawing.Point(248, 40);
			this.chkRegEx.Name = "chkRegEx";
			this.chkRegEx.Size = new System.Drawing.Size(88, 16);
			this.chkRegEx.TabIndex = 7;
			this.chkRegEx.Text = "Use RegEx";
			this.toolTip1.SetToolTip(this.chkRegEx, "Check to use regular expressions");
			// 
			// chkIcase
			// 
			this.chkIcase.Location = new System.Drawing.Point(248, 16);
			this.chkIcase.Name = "chkIcase";
			this.chkIcase.Size = new System.Drawing.Size(96, 16);
			this.chkIcase.TabIndex = 6;
			this.chkIcase.Text = "Ignore Case";
			this.toolTip1.SetToolTip(this.chkIcase, "Check to ignore case");
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(248, 104);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(88, 32);
			this.btnSave.TabIndex = 12;
			this.btnSave.Text = "Save";
			this.toolTip1.SetToolTip(this.btnSave, "Press to save current data to a separate file");
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// groupBoxAdvSearch
			// 
			this.groupBoxAdvSearch.Location = new System.Drawing.Point(240, 88);
			this.groupBoxAdvSearch.Name = "groupBoxAdvSearch";
			this.groupBoxAdvSearch.Size = new System.Drawing.Size(104, 56);
			this.groupBoxAdvSearch.TabIndex = 16;
			this.groupBoxAdvSearch.TabStop = false;
			this.groupBoxAdvSearch.Text = "Store to file:";
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.groupBoxShow,
																				 this.groupBoxSearch});
			this.panel1.Location = new System.Drawing.Point(8, 80);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(480, 160);
			this.panel1.TabIndex = 1;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(496, 513);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBoxTarget,
																		  this.statusBar1,
																		  this.panel1,
																		  this.textBox1});
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(504, 400);
			this.Name = "Form1";
			this.Text = "XML DataViewer";
			this.groupBoxTarget.ResumeLayout(false);
			this.groupBoxShow.ResumeLayout(false);
			this.groupBoxSearch.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Methods: Callbacks for Controls


		#endregion

		#region Start
		/// <summary>
		/// Windows Forms needs a single-threaded apartment for the common dialogs and the clipboard
		/// used by Copy.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		#endregion

		#region Callback procedures for Controls (Menu and Buttons)

		#region Menu callbacks
		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Copy is skipped when nothing is selected.
		/// </summary>
		private void menuItemCopy_Click(object sender, System.EventArgs e)
		{
			if( textBox1.SelectedText != "" )
			{
				textBox1.Copy();
			}
		}

		/// <summary>
		/// Writing textDataPath.Text raises TextChanged, which runs validateFileName and enables
		/// View Data when the file exists.
		/// </summary>
		private void menuItemOpenFile_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
				if (openFileDialog1.FileName.Length > 0)
				{
					inputFile = openFileDialog1.FileName;
					textDataPath.Text = Path.GetFullPath(inputFile);
					toolTip1.SetToolTip(this.textDataPath, Path.GetFullPath(inputFile));
				}
		}

		/// <summary>
		/// The chosen font is applied only to the main text box and kept in currFont.
		/// </summary>
		private void menuItemFont_Click(object sender, System.EventArgs e)
		{
			if(fontDialog1.ShowDialog() == DialogResult.OK)
			{
				currFont = fontDialog1.Font;
				textBox1.Font = currFont;
			}
		}

		/// <summary>
		/// The dialog is shown modally, so the form waits until it closes.
		/// </summary>
		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			AboutDialogBox aboutbox = new AboutDialogBox();
			aboutbox.ShowDialog();
		}

		

		/// <summary>
		/// Focus comes first so the selection is visible in the text box.
		/// </summary>
		private void menuItemSelectAll_Click(object sender, System.EventArgs e)
		{
			textBox1.Focus();
			textBox1.SelectAll();
		}
		#endregion

		#region Button callbacks
	
		/// <summary>
		/// Same steps as the Open menu item; the path box change handler enables View Data.
		/// </summary>
		private void btnSelectFile_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
				if (openFileDialog1.FileName.Length > 0)
				{
					inputFile = openFileDialog1.FileName;
					textDataPath.Text = Path.GetFullPath(inputFile);
					toolTip1.SetToolTip(this.textDataPath, Path.GetFullPath(inputFile));
				}
		}

		/*
		 * This method require the text is assigned.
		 */
		private void validateFileName()
		{
			// An empty or missing path leaves both inputFile and the button state as they were;
			// the button is only ever enabled here.
			if (textDataPath.Text != "")
			{
				string filename = textDataPath.Text;
				FileInfo fi = new FileInfo(filename);
				if (fi.Exists)
				{
					inputFile = filename;
					btnViewData.Enabled = true;
				}
			}
		}

		/// <summary>
		/// FileInfo can throw for a malformed path while the user is still typing; the exception is
		/// shown in a message box instead of leaving the handler.
		/// </summary>
		private void textDataPath_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				validateFileName();
			}
			catch(Exception ex)
			{
				MessageBox.Show("Exception: " + ex.ToString());
			}
		}

		/// <summary>
		/// With validation unchecked, the file is shown as raw text and the show options stay off
		/// because there is no parsed view; otherwise the file is parsed and, if that succeeds,
		/// rendered with tags and cached. The search group is enabled in both branches.
		/// </summary>
		private void btnViewData_Click(object sender, System.EventArgs e)
		{
			valid = false;
			try
			{
				if (! chkValidateXML.Checked)
				{
					// The encoding is taken from the first bytes of the file before the reader
					// opens it.
					Encoding enc = fileEncoding(inputFile);
					labelCaption1.Text = "Data unparsed.";
					sr = new StreamReader(Path.GetFullPath(inputFile), enc);
					textBox1.Text = sr.ReadToEnd();

					textBox1.Focus();
					textBox1.Select(0, 0);
					textBox1.ScrollToCaret();
					statusBar1.Text = "";
					groupBoxShow.Enabled = false;
					comboBox1.Enabled = false;
					labelCaption3.Visible = false;
				}
				else
				{
					// ValidationType.None makes the reader check only that the XML is well formed;
					// no callback is attached in this mode.
					Validate(inputFile, ValidationType.None);
					// Both cache entries are reset to empty so Refresh regenerates the views for
					// this file.
					with_tag[inputFile] = "";
					without_tag[inputFile] = "";
				}
				// モードによって分ける
				if (valid)
				{
					// Runs only after a successful parse, so the tagged view is built from
					// well-formed input.
					viewWithTags(Path.GetFullPath(inputFile));
					// The rendered markup is cached here and later reparsed by dataOrientedSearch
					// when the box shows another view.
					with_tag[inputFile] = textBox1.Text;// save it to the hashtable.
					wTags = true;
					textBox1.Focus();
					textBox1.Select(0, 0);
					textBox1.ScrollToCaret();
					groupBoxShow.Enabled = true;
					// 検索のモード設定
					comboBox1.Enabled = true;
					labelCaption3.Visible = true;
				}
				
				groupBoxSearch.Enabled = true;
				labelCaption2.Visible = true;
				
			}
			catch (Exception ex)
				
			{
				MessageBox.Show("Error occurred while validation: " + ex.ToString(), ex.GetType().ToString(),MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			finally
			{
				// sr is assigned only in the raw-text branch.
				if (sr != null)
					sr.Close();
			}
		}

		/*
		 * Guessing the encoding of a file.
		 */
		private Encoding fileEncoding(string filename)
		{
			Encoding enc;
			byte[] bom = new byte[4];
			// FileMode.Open throws if the file is missing; the exception reaches the catch in
			// btnViewData_Click.
			FileStream file =new FileStream(Path.GetFullPath(filename), FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(file);
			// A file shorter than four bytes leaves the unread slots at zero, which falls to the
			// default case.
			br.Read(bom, 0, bom.Length);
			br.Close();
			file.Close();

			switch(bom[0])
			{
				case 0xfe:
					if (bom[1] == 0xff)
					{
						enc = Encoding.Unicode;
					}
					else
					{
						enc = Encoding.UTF8;
					}
					break;
				case 0xff:
					if (bom[1] == 0xfe)
					{
						enc = Encoding.BigEndianUnicode;
					}
					else
					{
						enc = Encoding.UTF8;
					}
					break;
				case 0xef:
					if (bom[1] == 0xbb &&
						bom[2] == 0xbf)
						enc = Encoding.UTF8;
					else
						enc = Encoding.UTF8;
					break;
				default:
					enc = Encoding.UTF8;
					break;
			}

			return enc;
		}

		#endregion

		#endregion

		#region XML parsing and validation 

		private void Validate(string filename, ValidationType vt)
		{
			try
			{
				// The XmlTextReader reads data into an internal buffer. By default the
				// buffer is populated as you call XmlTextReader.Read to advance from one 
				// node to the next. It is possible for XSD validation to retrieve data 
				// from the buffer out of sync with the XmlTextReader.Read method. For 
				// example, a call to XmlTextReader.ReadString results in the subsequent 
				// nodes data being read into the buffer and then the next call to 
				// XmlTextReader.Read returns immediately without reading any data. In order
				// to keep the XmlTextReader and the XmlValidatingReader validation  
				// in sync, the XmlValidatingReader Read method must be used instead of the 
				// XmlTextReader Read method.
				xtr = new XmlTextReader(filename);
				reader = new XmlValidatingReader(xtr);
				// With no resolver, external DTDs and entities are not fetched.
				reader.XmlResolver = null;
				reader.ValidationType = vt;
				if (vt == ValidationType.None)
				{
					labelCaption1.Text = "Parsing XML file...";
				}
				else
				{
					labelCaption1.Text = "Validating XML file...";
					// Only the validating mode resets the success flag and attaches the callback
					// that clears it.
					m_success = true;
					// Add the validation event handler. 
					reader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack); 
				}
				
				// Read XML data 
				while (reader.Read())
				{
				}

				valid = true;
				if (vt == ValidationType.None)
				{
					labelCaption1.Text = "Finished parsing file.";
				}
				else
				{
					string validity = m_success ? "successful" : "failed";
				
					labelCaption1.Text = "Validation " + validity + ".";
				}
			}
			catch (XmlException xe)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append ("Validation error:\n");
				sb.Append (Path.GetFileName(inputFile) + ", Line No. " + xe.LineNumber + ", Position" + xe.LinePosition + "\n");
				sb.Append (xe.Message + "\n");
				MessageBox.Show("Validation error: " + sb.ToString(),"An error found in your data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				int charCount = 0;
				for(int i = 0; i < xe.LineNumber - 1 && i < textBox1.Lines.Length; i++)
				{
					charCount += textBox1.Lines[i].Length + 1;
				}
				textBox1.Focus();
				textBox1.Select(charCount + xe.LinePosition, 0);
				textBox1.ScrollToCaret();
				// Other exception types leave valid as the caller set it, which is false.
				valid = false;
			}

			catch (Exception ex)
			{
				MessageBox.Show("Validation error: " + ex.Message, ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				// Close the reader
				if (reader != null)
					reader.Close();
				// Both readers are closed, whichever step failed.
				if (xtr != null)
					xtr.Close();
			}
		}

		/// <summary>
		/// Called once per validation error in a validating mode; the read loop continues, so
		/// several messages can appear for one file.
		/// </summary>
		public void ValidationCallBack(object sender, ValidationEventArgs args) 
		{ 
			m_success = false; 
			MessageBox.Show("Validation error: " + args.Message); 
		}

		#endregion

		#region Methods on XML parsing

		/// <summary>
		/// An empty search string is rejected before any state changes. The step buttons are
		/// disabled until a new searchAll enables them. SelectedIndex is -1 while the combo box
		/// still shows its initial text, which is treated as a whole-document search.
		/// </summary>
		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			if (textSearchString.Text == "")
			{
				MessageBox.Show("Put the string to search","Error occurred:",MessageBoxButtons.OK);
				textSearchString.Focus();
				return;
			}
			
			btnSforward.Enabled = false;
			btnSbackward.Enabled = false;

			// With Use RegEx checked, an invalid pattern makes the Regex constructor throw
			// ArgumentException.
			setReg();
			string scope;
			if (comboBox1.SelectedIndex == -1)
			{
				scope = "whole document";
			}
			else
			{
				scope = comboBox1.Items[comboBox1.SelectedIndex].ToString();
			}

			switch(scope)
			{
				case "text only (words)":
					dataOrientedSearch(XmlNodeType.Text,string.Empty);
					break;
				case "lemm attributes (lemma)":
					dataOrientedSearch(XmlNodeType.Attribute,"lemm");
					break;
				case "gramm attributes (POS, grammar notes)":
					dataOrientedSearch(XmlNodeType.Attribute,"gramm");
					break;
				case "phon attributes (phonetic transcription)":
					dataOrientedSearch(XmlNodeType.Attribute,"phon");
					break;
				case "all attributes (include notes, or your original attributes)":
					dataOrientedSearch(XmlNodeType.Attribute,string.Empty);
					break;
				default:
					searchAll();
					break;
			}

		}

		/// <summary>
		/// Selects match matchNo, then advances it. Example with 3 matches: searchAll leaves
		/// matchNo at 1; pressing shows index 1 and sets 2; pressing again shows index 2, sets 3
		/// and disables this button.
		/// </summary>
		private void btnSforward_Click(object sender, System.EventArgs e)
		{
			matchPosition[matchNo] = textMatch[matchNo].Index;
			matchLength[matchNo] = textMatch[matchNo].Length;
			textBox1.Focus();
			textBox1.Select(textMatch[matchNo].Index, textMatch[matchNo].Length);
			textBox1.ScrollToCaret();
			currPosition = textMatch[matchNo].Index + textMatch[matchNo].Length;
			matchNo = matchNo + 1;
			if ( matchNo < textMatch.Count )
			{
				btnSforward.Enabled = true;
			}
			else
			{
				btnSforward.Enabled = false; // 取りあえず、表示するだけ。不具合の原因になるのでオフにする
			}
			btnSbackward.Enabled = true;
		}

		/// <summary>
		/// matchNo points one past the shown match, so two steps back reach the previous one;
		/// adding one at the end restores the one-past rule. Example: matchNo 3 (index 2 shown)
		/// becomes 1, index 1 is selected, and matchNo returns to 2, so forward shows index 2
		/// again.
		/// </summary>
		private void btnSbackward_Click(object sender, System.EventArgs e)
		{
			matchNo = matchNo - 1; // go for the previous mach.
			matchNo = matchNo - 1; // ラベルの表記とすこし違う点に注意
			textBox1.Focus();
			textBox1.Select(textMatch[matchNo].Index, textMatch[matchNo].Length);
			textBox1.ScrollToCaret();
			currPosition = textMatch[matchNo].Index + textMatch[matchNo].Length;
			
			btnSforward.Enabled = true;
			if (matchNo > 0)
			{
				btnSbackward.Enabled = true;
			}
			else
			{
				btnSbackward.Enabled = false;
			}
			matchNo = matchNo + 1;
		}

		/*
		 * スペースを使って、文章形式に書式をととのえて表示する。
		 */
		private void viewWithoutTags(string filename)
		{
			wNo = 0; sNo = 0;
			try
			{
				StringBuilder strBuild = new StringBuilder();
				xtr = new XmlTextReader(filename);
				xtr.XmlResolver = null;
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				while (xtr.Read()) 
				{
					switch (xtr.NodeType) 
					{
						case XmlNodeType.Element: // The node is an element.
							if (xtr.LocalName.Equals("w")) 
							{
								// ReadString consumes the word's text, so the text node is never
								// seen by the switch.
								strBuild.AppendFormat("{0} ",xtr.ReadString());
								wNo++;
							}
							break;
						case XmlNodeType.EndElement: //Display the end tag.
							if (xtr.LocalName.Equals("s")) 
							{
								strBuild.AppendFormat("\r\n");
								sNo++;
							}
							if (xtr.LocalName.Equals("p")) 
							{
								strBuild.AppendFormat("\r\n");
							}
							break;
						default:
							break;
					}
				}

				printLines(strBuild.ToString(),true);
				// Sentence count is reported as lines, since each s ends one line.
				statusBar1.Text = sNo.ToString() + " lines, " + wNo.ToString() + " words in " + Path.GetFileName(inputFile);
			} 
			catch (System.IO.FileNotFoundException fe) 
			{
				MessageBox.Show("ファイル" + fe.FileName + "が見つかりません。"); 
			}
			catch (Exception e) 
			{
				MessageBox.Show(e.ToString()); 
			}
			finally
			{
				if (xtr != null)
					xtr.Close();
			}
		}

		/*
		 * スペースを使って、文章形式に書式をととのえて表示する。
		 */
		private void viewWithTags(string filename)
		{
			StringBuilder strBuild = new StringBuilder();//输出结果的字符串构造器
			pNo = 0; sNo = 0; wNo = 0;

			try
			{
				xtr = new XmlTextReader(filename);
				xtr.XmlResolver = null;
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				while (xtr.Read()) 
				{
					switch (xtr.NodeType) 
					{
						case XmlNodeType.Element: // The node is an element.
							// Name keeps any prefix, unlike the LocalName tests in the other
							// parsing methods.
							if (xtr.Name.Equals("w"))
							{
								strBuild.AppendFormat("\t");
								wNo++;
							}
							else if (xtr.Name.Equals("s"))
								sNo++;
							else
							{
								strBuild.AppendFormat("\r\n");
								if (xtr.Name.Equals("p"))
									pNo++;
							}
							
							strBuild.AppendFormat("<{0}", xtr.Name);
							
							if (xtr.HasAttributes) 
							{
								for (int i = 0; i < xtr.AttributeCount; i++) 
								{
									xtr.MoveToAttribute(i);
									// Attribute values are written back escaped between double
									// quotes, so the view parses again for the scoped searches.
									strBuild.AppendFormat(" {0}=\"{1}\"", xtr.Name, xtr.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"));
								}
								// Returns from the attributes to the element so IsEmptyElement
								// below reads the element.
								xtr.MoveToElement();
							}
							strBuild.AppendFormat(xtr.IsEmptyElement ? "/>" : ">");
							break;
						case XmlNodeType.Text: // A text node.
							// Text is escaped so the rendered view parses again as XML in
							// dataOrientedSearch; quotes need no escaping outside attributes.
							strBuild.Append(xtr.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
							break;
						case XmlNodeType.Comment: //Display the Comment node.
							strBuild.AppendFormat("<!--{0}-->", xtr.Value);
							break;
						case XmlNodeType.XmlDeclaration: //Display the Declaration node.
							strBuild.AppendFormat("<?xml {0}?>", xtr.Value);
							break;
						case XmlNodeType.DocumentType: //display the DTDs
							// The internal subset is written in brackets only when the DOCTYPE has
							// one.
							strBuild.AppendFormat(xtr.Value == "" ? "<!DOCTYPE {0}>" : "<!DOCTYPE {0} [{1}]>", xtr.Name, xtr.Value);
							break;
						case XmlNodeType.EndElement: //Display the end tag.
							strBuild.AppendFormat("</{0}>", xtr.Name);
							strBuild.AppendFormat("\r\n");
							break;
						default:
							break;
					}
				}
				printLines(strBuild.ToString(),true);
				statusBar1.Text = pNo.ToString() + " paragraphs, " + sNo.ToString() + " sentences, " + wNo.ToString() + " words in " + Path.GetFileName(inputFile);
			} 
			catch (System.IO.FileNotFoundException fe) 
			{
				MessageBox.Show("ファイル" + fe.FileName + "が見つかりません。"); 
			}
			catch (Exception e) 
			{
				MessageBox.Show(e.ToString()); 
			}
			finally
			{
				if (xtr != null)
					xtr.Close();
			}
		}

		/// <summary>
		/// The radio button picks the target view and wTags records the view shown now. Switching
		/// views uses the cached text when its entry is non-empty and regenerates otherwise, then
		/// flips wTags; choosing the view already shown always regenerates it.
		/// </summary>
		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			if (rBtnWithoutTag.Checked == true)
			{
				if (wTags == true)
				{
					if (((string)without_tag[inputFile]) != "")
					{
						// Cached text already holds its line breaks, so pieces are joined without
						// adding more.
						printLines((string)without_tag[inputFile],false);
						textBox1.Focus();
						textBox1.Select(0, 0);
						textBox1.ScrollToCaret();
					}
					else
					{
						viewWithoutTags(inputFile);
						textBox1.Focus();
						textBox1.Select(0, 0);
						textBox1.ScrollToCaret();
					}
					wTags = false;
				}
				else
				{
					viewWithoutTags(inputFile);
					textBox1.Focus();
					textBox1.Select(0, 0);
					textBox1.ScrollToCaret();
				}
			}
			else
			{
				if (wTags == false)
				{
					if (((string)with_tag[inputFile]) != "")
					{
						printLines((string)with_tag[inputFile],false);
						textBox1.Focus();
						textBox1.Select(0, 0);
						textBox1.ScrollToCaret();
					}
					else
					{
						viewWithTags(inputFile);
						textBox1.Focus();
						textBox1.Select(0, 0);
						textBox1.ScrollToCaret();
					}
					wTags = true;
				}
				else
				{
					viewWithTags(inputFile);
					textBox1.Focus();
					textBox1.Select(0, 0);
					textBox1.ScrollToCaret();
				}
			}
		}

		/*
		 *  printLine works for searching whole text and without_tag style.
		 */
		private void printLines(string texts, bool putCR)
		{
			int offset = 0;
			int i = 0;
			int lines = 0;

			MatchCollection mc = Regex.Matches(texts, "\n");
			lines = mc.Count;
			string[] output_lines = new string[lines];

			for (i = 0; i < lines; i++ )
			{
				int end_of_line = mc[i].Index;
				output_lines[i] = texts.Substring(offset, end_of_line - offset);
				offset = end_of_line;
			}
			
			
			textBox1.Text = "";
			foreach (string str in output_lines)
			{
				if (putCR)
				{
					textBox1.AppendText(str + "\n");
				}
				else
				{
					textBox1.AppendText(str);
				}
			}
		}

		/// <summary>
		/// Same splitting as above, returning the pieces for printMatchLines.
		/// </summary>
		private string[] printLines(string texts)
		{
			int offset = 0;
			int i = 0;
			int lines = 0;

			MatchCollection mc = Regex.Matches(texts, "\n");
			lines = mc.Count;
			string[] output_lines = new string[lines];

			for (i = 0; i < lines; i++ )
			{
				int end_of_line = mc[i].Index;
				output_lines[i] = texts.Substring(offset, end_of_line - offset);
				offset = end_of_line;
			}
			return output_lines;
		}

		/// <summary>
		/// dataOrientedSearch wraps each hit in angle brackets, so keeping only pieces that contain
		/// a "&lt;...&gt;" pair shows just the sentences with hits. Example: "the &lt;dog&gt; ran"
		/// is kept and "a cat sat" is dropped.
		/// </summary>
		private void printMatchLines(string texts, bool putCR)
		{
			int lineno = 0;
			
			string[] texts_lines = printLines(texts);
			Regex lines_regex = new Regex(@"<[^>]+>");
			textBox1.Text = "";
			foreach (string str in texts_lines)
			{
				if (lines_regex.Match(str).Success)
				{
					if (putCR)
					{
						this.textBox1.AppendText(str + "\n");
					}
					else
					{
						this.textBox1.AppendText(str);
					}
					lineno++;
				}
			}
		}

		#region Searching procedures (special, simple, advanced)
		/*
		 * search for all text at once
		 */
		private void searchAll()
		{
			string texts = textBox1.Text;
			currPosition = 0;
		
			int lineHeaderLength = 0;
			Match m_no;
			m_no = Regex.Match(texts, "<p>");
			// Captures.Count of a single Match is 0 or 1, so the digit count is 1 and the format
			// becomes "{0:D1}".
			lineHeaderLength = m_no.Captures.Count.ToString().Length;
			lineHeaderFormat = "{0:D" + lineHeaderLength.ToString() + "}";

			matchNo = 0;
			textMatch = reg.Matches(texts, currPosition);
			if (textMatch.Count != 0)
			{
				matchPosition = new int[textMatch.Count];
				matchLength = new int[textMatch.Count];
				matchPosition[matchNo] = textMatch[matchNo].Index;
				matchLength[matchNo] = textMatch[matchNo].Length;
				textBox1.Focus();
				textBox1.Select(textMatch[matchNo].Index, textMatch[matchNo].Length);
				textBox1.ScrollToCaret();
				currPosition = textMatch[matchNo].Index + textMatch[matchNo].Length;
				labelCaption2.Text = textMatch.Count.ToString() + " matches found";
				labelCaption2.TextAlign = ContentAlignment.MiddleLeft;
				matchNo = matchNo + 1;
				if ( matchNo < textMatch.Count )
				{
					btnSforward.Enabled = true;
				}
			}
			else
			{
				// the first match doesn't return matches.
				labelCaption2.Text = "No match found.";
				labelCaption2.TextAlign = ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Works on the tagged markup: the box text when the tagged view is shown, otherwise the
		/// cached with_tag entry. Only w elements are inspected. In attribute mode a word whose
		/// chosen attribute, or any attribute when name is empty, matches is written as
		/// "&lt;word&gt; ". In text mode the first match inside the word is wrapped in angle
		/// brackets. Lines end at each s and p, and printMatchLines then keeps the lines with hits.
		/// </summary>
		private void dataOrientedSearch(XmlNodeType type, string name)
		{
			StringBuilder strBuild = new StringBuilder();
			int charno = 0;
			int hitcount = 0;
			string taggedText;
			if (wTags)
			{
				taggedText = textBox1.Text;
			} 
			else 
			{
				// When the raw-text view was loaded without parsing, this entry has never been
				// filled.
				taggedText = (string)with_tag[inputFile];
			}

			try
			{
				XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
				xtr = new XmlTextReader(taggedText, XmlNodeType.Document, context);
				xtr.XmlResolver = null;
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				int i = 0;
				while(xtr.Read())
				{
					// The switch compares node type names as strings, so the labels must match the
					// enum member names.
					switch(xtr.NodeType.ToString())
					{
						case "Element":
							if (xtr.LocalName.Equals("w"))
							{
								switch(type.ToString())
								{
									case "Attribute":
										bool find_flag = false;
										if (xtr.HasAttributes)
										{
											for (i = 0; i < xtr.AttributeCount; i++) 
											{
												xtr.MoveToAttribute(i);
												// Check the attribute name.
												string attrName  = xtr.Name;
												// can ignore upper and lower cases
												string attrVal = xtr.Value;
												// An empty name accepts a match in any attribute of
												// the word.
												if (name.Equals(string.Empty))
												{
													if (reg.Match(attrVal).Success)
													{
														find_flag = true;
													}
												}
												else if (attrName == name)
												{											
													if (reg.Match(attrVal).Success)
													{
														find_flag = true;
													}
												}
											}
											xtr.MoveToElement();
										}
										// ReadString must follow MoveToElement, because it reads
										// from the element node and not from an attribute.
										string str = xtr.ReadString();//this must be here.
										if (find_flag == true)
										{
											strBuild.AppendFormat("<{0}> ",str);
											hitcount = hitcount + 1;
											charno = strBuild.Length;
										}
										else
										{
											strBuild.AppendFormat("{0} ", str);
											charno = strBuild.Length;
										}
										find_flag = false;//resume
										break;
									case "Text":
										// Example: with 10 characters already built, word
										// "running" and pattern "run", the match is at 0 with
										// length 3; "running " is appended, "<" goes in at 10 and
										// ">" at 14, one further to allow for the inserted "<",
										// giving "<run>ning ".
										int matchPos = 0;
										int matchLen = 0;
										string tx = xtr.ReadString();
										if (reg.Match(tx).Success)
										{
											// Each Match call starts at the beginning of tx, so
											// all three return the same first match.
											matchPos = reg.Match(tx).Index;
											matchLen = reg.Match(tx).Length;
											strBuild.AppendFormat("{0} ", tx);
											strBuild.Insert(charno+matchPos, "<");
											strBuild.Insert(charno+matchPos+matchLen+1, ">");
											hitcount = hitcount + 1;
											charno = strBuild.Length;
										}
										else
										{
											strBuild.AppendFormat("{0} ", tx);
											charno = strBuild.Length;
										}
										break;
									default:
										// Any type other than Attribute or Text shows this message
										// once for every w element.
										MessageBox.Show(comboBox1.SelectedText + "is not available.", "Error occurred: ",MessageBoxButtons.OK,MessageBoxIcon.Warning);
										comboBox1.Focus();
										break;
								}
							}
							break;
						case "EndElement":
							if (xtr.LocalName.Equals("s"))
							{
								strBuild.AppendFormat("\r\n");
							}
							if (xtr.LocalName.Equals("p")) 
							{
								strBuild.AppendFormat("\r\n");
							}
							// charno tracks the builder length so the text case knows where the
							// next word starts.
							charno = strBuild.Length;
							break;
						default:
							break;
					}
				}
				printMatchLines(strBuild.ToString(),true);
				labelCaption2.Text = hitcount.ToString() + " matches found";
				labelCaption2.TextAlign = ContentAlignment.MiddleLeft;
				// The box now shows the hit list, so Refresh treats it as the untagged side.
				wTags = false;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
			finally
			{
				if (xtr != null)
					xtr.Close();
			}
		}
		#endregion

		#endregion 


		#region Communication with textBoxes, labels, and others

		/*
		 * Both plain text search and regular expression search are supported. 
		 * 
		 * If Use RegEx (regular expression) is not checked, all the special characters are parsed with Regex.Escape method.
		 */
		private void setReg()
		{
			if (this.chkRegEx.Checked == true)
			{
				if (this.chkIcase.Checked == true)
				{
					this.reg = new Regex(textSearchString.Text, RegexOptions.IgnoreCase);
				}
				else
				{
					this.reg = new Regex(textSearchString.Text);
				}
			}
			else
			{
				if (this.chkIcase.Checked == true)
				{
					this.reg = new Regex(Regex.Escape(textSearchString.Text),RegexOptions.IgnoreCase);
				}
				else
				{
					this.reg = new Regex(Regex.Escape(textSearchString.Text));
				}
			}
		}
		
		/// <summary>
		/// Nothing is saved while the text box is empty.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if (textBox1.Text != "")
			{
				saveFile();
			}
		}

		/// <summary>
		/// Writes the box text as shown, overwriting any existing file; Encoding.UTF8 writes a byte
		/// order mark first.
		/// </summary>
		private void saveFile()
		{
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				if (saveFileDialog1.FileName.Length > 0)
				{
					outputFile = saveFileDialog1.FileName;
					StreamWriter sw = new StreamWriter(Path.GetFullPath(outputFile),false,Encoding.UTF8);
					sw.Write(textBox1.Text);
					sw.Flush();
					sw.Close();
					MessageBox.Show(Path.GetFileName(outputFile) + " saved successfully","File: " + Path.GetFullPath(outputFile),MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
		}

		/// <summary>
		/// Same check as the Save button before saving.
		/// </summary>
		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			if (textBox1.Text != "")
			{
				saveFile();
			}
		}
		#endregion
	}
}
