/*
 * Builds a fixed-size About dialog whose controls are stacked top to bottom, each placed relative
 * to the bottom of the one above it and to the title label's right edge. Its link label opens the
 * link data stored on the link when clicked. The file also defines a plain holder for a font, a
 * cursor position and a selection value, and an event-argument type with a matching delegate that
 * carries two flags.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace IPAStringEditor {
public class AboutDialogBox : Form {
  private string      appName     = "Unicode-based IPA String Editor";
  private string      appVersion  = @"Version 1.0";

  private Label       label1      = new Label();
  private Label       label2      = new Label();
  private LinkLabel   linklabel1  = new LinkLabel();
  private Button      button      = new Button();

  public AboutDialogBox() {
    Text = "About IPA String Editor";
    StartPosition = FormStartPosition.CenterParent;
    FormBorderStyle = FormBorderStyle.FixedDialog;
    ControlBox = false;
    MaximizeBox = false;
    MinimizeBox = false;
    ShowInTaskbar = false;

    label1.Parent = this;
    label1.Text = appName + " " + appVersion;
    label1.Font = new Font(FontFamily.GenericSerif, 14.0f,
			   FontStyle.Italic);
    label1.AutoSize = true;
    label1.TextAlign = ContentAlignment.MiddleCenter;
    label1.Location = new Point(label1.Font.Height / 2,
				label1.Font.Height / 2);
    // Once AutoSize has sized the title label, its right edge sets the width used by the other
    // labels, by the button centring and by the client area, so the dialog width follows the
    // title's font and text.
    int width = label1.Right;

    label2.Parent = this;
    label2.Text = "© 2003 by Taro Example";
    label2.Font = new Font(FontFamily.GenericSerif, 12.0f);
    // Each control sits one line height of its own font below the previous control's bottom edge,
    // so these blocks must run in this order.
    label2.Location = new Point(0, label1.Bottom + label2.Font.Height);
    label2.Size = new Size(width, label2.Font.Height);
    label2.TextAlign = ContentAlignment.MiddleCenter;

    linklabel1.Parent = this;
    linklabel1.Text = @"URL: http://www.example-univ.example/~u/tools/";
    linklabel1.Font = new Font(FontFamily.GenericSerif, 12.0f);
    linklabel1.Location = new Point(0, label2.Bottom + linklabel1.Font.Height);
    linklabel1.Size = new Size(width, linklabel1.Font.Height);
    linklabel1.TextAlign = ContentAlignment.MiddleCenter;
    // Only the characters starting at index 5, for 41 characters, act as the link, and the click
    // handler opens the data string given here rather than the label text.
    linklabel1.Links.Add(5, 41,
		      "www.example-univ.example/~u/tools/");
    linklabel1.LinkClicked +=
      new LinkLabelLinkClickedEventHandler(linklabel1_LinkClicked);

    button.Parent = this;
    button.Text = @"OK";
    // The button's size and spacing scale with its font height; for example, a 13-pixel font gives
    // a 52 by 26 button.
    button.Size = new Size(4 * button.Font.Height, 2 * button.Font.Height);
    button.Location = new Point((width -  button.Size.Width)/2,
				linklabel1.Bottom +  2 * button.Font.Height);
    button.DialogResult = DialogResult.OK;
    // Because the same button is both the accept and the cancel button, pressing Enter or Escape
    // closes the dialog with DialogResult.OK.
    CancelButton = button;
    AcceptButton = button;
    ClientSize = new Size(width,
			  button.Bottom + 2 * button.Font.Height);

    Controls.Add(linklabel1);
    Controls.Add(button);
  }

  private void linklabel1_LinkClicked(object sender,
				      LinkLabelLinkClickedEventArgs e) {
    // Finds the clicked link in the label's own collection and marks it visited, then passes that
    // link's data to Process.Start.
    this.linklabel1.Links[this.linklabel1.Links.IndexOf(e.Link)]
      .Visited = true;
    // Navigate to a URL.
    System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
  }
}

/// <summary>
/// Stores any font, including null, and any integer position or selection exactly as given, with no
/// checks.
/// </summary>
public class TextInfo {
  private Font currFont;
  private int currCursorPos;
  private int currCursorSel;

  public Font CurrFont {
    set {currFont = value;}
    get {return currFont;}
  }

  public int CurrPos {
    set {currCursorPos = value;}
    get {return currCursorPos;}
  }

  public int CurrSel {
    set {currCursorSel = value;}
    get {return currCursorSel;}
  }
}

/// <summary>
/// Both flags stay false unless whoever raises the event sets them.
/// </summary>
public class HistoryEventArgs: System.EventArgs {
  public bool TextFocused;
  public bool TextReady;
}

public delegate void HistoryEventHandler(Object sender, HistoryEventArgs e);

} // namespace IPAStringEditor
