/*
 * Lets the user pick a source dongle whose serial starts with "2-" and a target whose serial
 * starts with "3-" from the locally attached CodeMeter containers, then runs the migration call on
 * that pair. The constructor copies each non-empty gateway and proxy setting into static JsonCall
 * properties before the first scan, so the JsonCall created later by the server check sees them.
 * CollectContainers rebuilds both combo boxes and reselects entries, which fills the name boxes
 * through the selection handlers. It then calls UpdateButtonStates, which enables migration only
 * when both lists have a selection. After every confirmed migration attempt the scan runs again,
 * so the lists show the dongles' new state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using torneTec.SessionManager;
using torneTec.SessionManager.Licensing;
using torneTec.SessionManager.Licensing.Gateway;

namespace DongleMigration
{
  public class MainForm : Form
  {
    public MainForm()
    {
      InitializeComponent();

      // Set server address from which will be migrated.
      if (!string.IsNullOrEmpty(ApplicationSettings.GatewayAddress))
      {
        // An empty or null setting leaves JsonCall's current value untouched, so each of these
        // blocks overrides only what is configured.
        JsonCall.UrlBase = ApplicationSettings.GatewayAddress;
        SessionManagerLogging.WriteInfoLogEntry("Constructor of tornetec.SessionManager.Licensing.MainForm: Set JsonCall.UrlBase to 'ApplicationSettings.GatewayAdress'.");
      }

      // Set proxy server to be used for the http communication.
      if (!string.IsNullOrEmpty(ApplicationSettings.CustomProxy))
      {
        JsonCall.CustomProxy = ApplicationSettings.CustomProxy;
        SessionManagerLogging.WriteInfoLogEntry("Constructor of tornetec.SessionManager.Licensing.MainForm: Set JsonCall.CustomProxy to 'ApplicationSettings.CustomProxy'.");
      }

      // Set username to authenifical with when using the proxy.
      if (!string.IsNullOrEmpty(ApplicationSettings.ProxyUser))
      {
        JsonCall.ProxyUser = ApplicationSettings.ProxyUser;
        SessionManagerLogging.WriteInfoLogEntry("Constructor of tornetec.SessionManager.Licensing.MainForm: Set JsonCall.ProxyUser to 'ApplicationSettings.ProxyUser'.");
      }

      // Set password to authenifical with when using the proxy.
      if (!string.IsNullOrEmpty(ApplicationSettings.ProxyPassword))
      {
        JsonCall.ProxyPassword = ApplicationSettings.ProxyPassword;
        SessionManagerLogging.WriteInfoLogEntry("Constructor of tornetec.SessionManager.Licensing.MainForm: Set JsonCall.ProxyPassword to 'ApplicationSettings.ProxyPassword'.");
      }

      // Set domain to authenifical with when using the proxy.
      if (!string.IsNullOrEmpty(ApplicationSettings.ProxyDomain))
      {
        JsonCall.ProxyDomain = ApplicationSettings.ProxyDomain;
        SessionManagerLogging.WriteInfoLogEntry("Constructor of tornetec.SessionManager.Licensing.MainForm: Set JsonCall.UrlBase to 'ApplicationSettings.ProxyDomain'.");
      }

      // The first scan runs before the form is shown; CollectContainers catches and logs its own
      // exceptions, so a failed scan does not abort construction.
      CollectContainers();
    }

    /// <summary>
    /// Rebuilds both lists from scratch and keeps the previous selections by position, not by
    /// object, so a rescan reselects the same index even if a different dongle now sits there.
    /// </summary>
    private void CollectContainers()
    {
      try
      {
        SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.MainForm.CollectContainers: Start.");
        // The finally block resets the cursor as well, so an exception mid-scan does not leave the
        // wait cursor showing.
        Cursor = Cursors.WaitCursor;

        // Remember the selected item.
        int dongle2xSelectedIndex = Math.Max(comboBoxDongle2x.SelectedIndex, 0);
        // The indices must be read before the lists are cleared; Math.Max turns the -1 of an
        // unselected list into 0, so the first scan selects the first entry of each list.
        int dongle3xSelectedIndex = Math.Max(comboBoxDongle3x.SelectedIndex, 0);

        // Remove old entries.
        comboBoxDongle2x.Items.Clear();
        // Clearing on every call drops entries for dongles that were unplugged since the last
        // scan.
        comboBoxDongle3x.Items.Clear();

        // Remove old names.
        textBoxDongle2Name.Clear();
        textBoxDongle3Name.Clear();

        // Get the firm codes.
        List<uint> firmCodes = Constants.FirmCodes;

        // Collect local container.
        List<CmContainerInfo> cmContainerInfoList = CmContainer.GetLocalDongles();
        // A container whose serial starts with neither "2-" nor "3-" goes into neither list, but
        // it is still logged below.
        foreach (CmContainerInfo cmContainerInfo in cmContainerInfoList)
        {
          // Create a CmContainer object and check wether it is a valid torneTec aktivation container.
          CmContainer cmContainer = new CmContainer(cmContainerInfo, firmCodes);

          // Dongle 2.x support dongle migration on 2.x only.
          if (cmContainer.SerialNumber.StartsWith("2-"))
          {
            comboBoxDongle2x.Items.Add(cmContainer);
          }
            // Dongle 3.x support dongle migration on 3.x and 2.x.
          else if (cmContainer.SerialNumber.StartsWith("3-"))
          {
            comboBoxDongle3x.Items.Add(cmContainer);
          }

          SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.MainForm.CollectContainers: Added CmContainer (local CmDongle) " + cmContainer);
        }

        // Reselect the first item from the start OR the last selected item.
        if (comboBoxDongle2x.Items.Count > dongle2xSelectedIndex)
        {
          // Setting SelectedIndex raises SelectedIndexChanged, which writes the container's name
          // into the matching text box.
          comboBoxDongle2x.SelectedIndex = dongle2xSelectedIndex;
        }

        // For example, if index 2 was selected and the rescan finds only two "3-" dongles, 2 > 2
        // fails, so the target list stays unselected and the migrate button turns off.
        if (comboBoxDongle3x.Items.Count > dongle3xSelectedIndex)
        {
          comboBoxDongle3x.SelectedIndex = dongle3xSelectedIndex;
        }

        // Update the state of the buttons.
        UpdateButtonStates();

        Cursor = Cursors.Default;
        SessionManagerLogging.WriteInfoLogEntry("Method tornetec.SessionManager.Licensing.MainForm.CollectContainers: End.");
      }
      catch (Exception ex)
      {
        // An exception stops the scan where it occurred, so the lists can be partly filled and the
        // button can keep its previous state.
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.CollectContainers.", ex);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// The migrate button starts disabled in the designer, so it becomes usable only after a scan
    /// leaves both lists with a selected entry.
    /// </summary>
    private void UpdateButtonStates()
    {
      try
      {
        buttonMigrateDongle2ToDongle3.Enabled = (comboBoxDongle2x.SelectedItem != null
          && comboBoxDongle3x.SelectedItem != null);
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.UpdateButtonsStates.", ex);
      }
    }

    /// <summary>
    /// Joins the caller's text, CallResult.Message, the server's error text (when a reply was
    /// received) and the caught exception's message with its inner message, putting a blank line
    /// before the server and exception parts. With onlyDisplayFirstPartOfMessage set, only the
    /// caller's text is shown. isError picks both the caption and the icon.
    /// </summary>
    private void ShowMessageToUser(bool isError, CallResult callResult, MessageBoxButtons buttonsToBeDisplayed,
      string firstPartOfMessage = "", bool onlyDisplayFirstPartOfMessage = false)
    {
      string caption = (isError) ? "Error" : "Info";
      string messageText = firstPartOfMessage;

      if (!onlyDisplayFirstPartOfMessage)
      {
        // Only a single newline separates the caller's text from Message; for example "The
        // operation was successful." and Message "Done" appear on two consecutive lines.
        if (messageText != string.Empty)
        {
          messageText += Environment.NewLine;
        }

        messageText += callResult.Message;

        if (callResult.ReceivedMessage != null)
        {
          // The blank line is added only when there is earlier text, so a message with no leading
          // parts does not start with empty lines.
          if (messageText != string.Empty)
          {
            messageText += Environment.NewLine;
            messageText += Environment.NewLine;
          }

          messageText += "The following message was received from the torneTec server:";
          messageText += Environment.NewLine;
          messageText += callResult.ReceivedMessage.ReturnMessage.ErrorText;
        }

        if (callResult.CaughtException != null)
        {
          if (messageText != string.Empty)
          {
            messageText += Environment.NewLine;
            messageText += Environment.NewLine;
          }

          messageText += "An exception occurred with the following message:";
          messageText += Environment.NewLine;
          messageText += callResult.CaughtException.Message;

          if (callResult.CaughtException.InnerException != null)
          {
            messageText += Environment.NewLine;
            messageText += callResult.CaughtException.InnerException.Message;
          }
        }
      }

      MessageBoxIcon messageBoxIcon = (isError) ? MessageBoxIcon.Error : MessageBoxIcon.Information;

      MessageBox.Show(messageText, caption, buttonsToBeDisplayed, messageBoxIcon);
    }

    /// <summary>
    /// Because the source dongle gets deactivated, the user must confirm first, and No is the
    /// default button. The null checks cover a list with no selection.
    /// </summary>
    private void ButtonMigrateDongle2ToDongle3Click(object sender, EventArgs e)
    {
      try
      {
        CmContainer cmContainer2x = (CmContainer)comboBoxDongle2x.SelectedItem;
        CmContainer cmContainer3x = (CmContainer)comboBoxDongle3x.SelectedItem;

        if ((cmContainer2x != null) && (cmContainer3x != null))
        {
          string messageText = "If you continue, the following actions will be performed: \n\n" +
            "1. The dongle '" + cmContainer2x.SerialNumber + "' will be deactivated." +
              " After deactivation, you can no longer run any torneTec software with it.\n" +
            "2.The dongle'" + cmContainer3x.SerialNumber + "' will be updated." +
              " After the update, you can replace the deactivated dongle with this dongle to run torneTec software.\n\n" +
            "Do you want to continue?";
          DialogResult dialogResult = MessageBox.Show(messageText, "Dongle migration.", MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

          if (dialogResult == DialogResult.Yes)
          {
            Cursor = Cursors.WaitCursor;
            // The cursor is reset right after the call and again in finally, so an exception
            // thrown by the migration still restores it.
            CallResult result = torneTec.SessionManager.Licensing.DongleMigration.Dongle2ToDongle3(cmContainer2x, cmContainer3x);
            Cursor = Cursors.Default;

            // Show result.
            if (result != null)
            {
              // On failure the caller's text is empty, so the Error dialog starts directly with
              // the CallResult details.
              string text = (result.Type == CallResultType.Ok) ? "The operation was successful." : string.Empty;

              ShowMessageToUser(result.Type != CallResultType.Ok, result, MessageBoxButtons.OK, text);
            }

            // The rescan runs after any confirmed attempt, including a failed one or a null
            // result, which skips the dialog.
            CollectContainers();
          }
        }
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.ButtonMigrateDongle2ToDongle3Click.", ex);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    private void ButtonRefreshDongleClick(object sender, EventArgs e)
    {
      try
      {
        CollectContainers();
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.ButtonRefreshDongleClick.", ex);
      }
    }

    /// <summary>
    /// Reports the server usable only when the status call returned Ok and all three service flags
    /// in the result are true.
    /// </summary>
    private void ButtonVerifyTornetecServerClick(object sender, EventArgs e)
    {
      try
      {
        JsonCall jsonCall = new JsonCall();
        Cursor = Cursors.WaitCursor;
        JsonGetServiceStatus jsonOutput;
        CallResult callResult = jsonCall.GetServiceStatus(out jsonOutput);
        Cursor = Cursors.Default;

        string text = string.Empty;
        bool isError = (callResult.Type != CallResultType.Ok);
        // On success only the summary sentence is shown and the CallResult details are hidden; on
        // failure they are appended.
        bool onlyDisplayFirstPartOfMessage = (callResult.Type == CallResultType.Ok);

        // Short-circuit order matters: jsonOutput is read only after the call reported Ok.
        if ((callResult.Type == CallResultType.Ok)
          && jsonOutput.Result.TicketService
          && jsonOutput.Result.ActivationNoService
          && jsonOutput.Result.WibuBoxInvalidationService)
        {
          text += "The torneTec server is available and is working properly." +
            " Dongle migration is possible.";
        }
        else
        {
          text += "The torneTec server is not available." +
            " Dongle migration is NOT possible.";
          // An Ok call with any service flag false also counts as an error. For example, Ok with
          // WibuBoxInvalidationService false shows the "not available" text with the Error icon
          // but no details, because onlyDisplayFirstPartOfMessage stays true.
          isError = true;
        }

        ShowMessageToUser(isError, callResult, MessageBoxButtons.OK, text, onlyDisplayFirstPartOfMessage);
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.ButtonVerifyTornetecServerClick.", ex);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// An index of -1 leaves the name box empty; otherwise the box shows the Name of the container
    /// at that index.
    /// </summary>
    private void ComboBoxDongle2XSelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        textBoxDongle2Name.Text = string.Empty;
        int selectedIndex = comboBoxDongle2x.SelectedIndex;

        if (selectedIndex >= 0)
        {
          CmContainer cmContainer = (CmContainer)comboBoxDongle2x.Items[selectedIndex];
          textBoxDongle2Name.Text = cmContainer.Name;
        }
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.ComboBoxDongle2XSelectedIndexChanged.", ex);
      }
    }

    /// <summary>
    /// Works the same way as the source-list handler, but for the target list and its name box.
    /// </summary>
    private void ComboBoxDongle3XSelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        textBoxDongle3Name.Text = string.Empty;
        int selectedIndex = comboBoxDongle3x.SelectedIndex;

        if (selectedIndex >= 0)
        {
          CmContainer cmContainer = (CmContainer)comboBoxDongle3x.Items[selectedIndex];
          textBoxDongle3Name.Text = cmContainer.Name;
        }
      }
      catch (Exception ex)
      {
        SessionManagerLogging.WriteExceptionLogEntry(true, "An error occurred at method tornetec.SessionManager.Licensing.MainForm.ComboBoxDongle3XSelectedIndexChanged.", ex);
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.labelDongle3x = new System.Windows.Forms.Label();
      this.comboBoxDongle3x = new System.Windows.Forms.ComboBox();
      this.labelDongle2x = new System.Windows.Forms.Label();
      this.buttonRefreshDongle = new System.Windows.Forms.Button();
      this.buttonMigrateDongle2ToDongle3 = new System.Windows.Forms.Button();
      this.comboBoxDongle2x = new System.Windows.Forms.ComboBox();
      this.groupBoxVerifyServer = new System.Windows.Forms.GroupBox();
      this.buttonVerifyTornetecServer = new System.Windows.Forms.Button();
      this.groupBoxDongle2ToDongle3 = new System.Windows.Forms.GroupBox();
      this.labelDongle3Serial = new System.Windows.Forms.Label();
      this.textBoxDongle3Name = new System.Windows.Forms.TextBox();
      this.labelDongle3Name = new System.Windows.Forms.Label();
      this.textBoxDongle2Name = new System.Windows.Forms.TextBox();
      this.labelDongle2Name = new System.Windows.Forms.Label();
      this.labelDongle2Serial = new System.Windows.Forms.Label();
      this.groupBoxVerifyServer.SuspendLayout();
      this.groupBoxDongle2ToDongle3.SuspendLayout();
      this.SuspendLayout();
      // 
      // labelDongle3x
      // 
      this.labelDongle3x.AutoSize = true;
      this.labelDongle3x.Location = new System.Drawing.Point(265, 18);
      this.labelDongle3x.Name = "labelDongle3x";
      this.labelDongle3x.Size = new System.Drawing.Size(130, 13);
      this.labelDongle3x.TabIndex = 12;
      this.labelDongle3x.Text = "Target CodeMeter Dongle";
      // 
      // comboBoxDongle3x
      // 
      this.comboBoxDongle3x.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDongle3x.FormattingEnabled = true;
      this.comboBoxDongle3x.Location = new System.Drawing.Point(312, 66);
      this.comboBoxDongle3x.Name = "comboBoxDongle3x";
      this.comboBoxDongle3x.Size = new System.Drawing.Size(195, 21);
      this.comboBoxDongle3x.TabIndex = 10;
      this.comboBoxDongle3x.SelectedIndexChanged += new System.EventHandler(this.ComboBoxDongle3XSelectedIndexChanged);
      // 
      // labelDongle2x
      // 
      this.labelDongle2x.AutoSize = true;
      this.labelDongle2x.Location = new System.Drawing.Point(5, 18);
      this.labelDongle2x.Name = "labelDongle2x";
      this.labelDongle2x.Size = new System.Drawing.Size(133, 13);
      this.labelDongle2x.TabIndex = 9;
      this.labelDongle2x.Text = "Source CodeMeter Dongle";
      // 
      // buttonRefreshDongle
      // 
      this.buttonRefreshDongle.Location = new System.Drawing.Point(267, 19);
      this.buttonRefreshDongle.Name = "buttonRefreshDongle";
      this.buttonRefreshDongle.Size = new System.Drawing.Size(240, 23);
      this.buttonRefreshDongle.TabIndex = 1;
      this.buttonRefreshDongle.Text = "Rescan Dongles";
      this.buttonRefreshDongle.UseVisualStyleBackColor = true;
      this.buttonRefreshDongle.Click += new System.EventHandler(this.ButtonRefreshDongleClick);
      // 
      // buttonMigrateDongle2ToDongle3
      // 
      this.buttonMigrateDongle2ToDongle3.Enabled = false;
      this.buttonMigrateDongle2ToDongle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.buttonMigrateDongle2ToDongle3.Location = new System.Drawing.Point(9, 99);
      this.buttonMigrateDongle2ToDongle3.Name = "buttonMigrateDongle2ToDongle3";
      this.buttonMigrateDongle2ToDongle3.Size = new System.Drawing.Size(498, 42);
      this.buttonMigrateDongle2ToDongle3.TabIndex = 7;
      this.buttonMigrateDongle2ToDongle3.Text = "Perform Migration";
      this.buttonMigrateDongle2ToDongle3.UseVisualStyleBackColor = true;
      this.buttonMigrateDongle2ToDongle3.Click += new System.EventHandler(this.ButtonMigrateDongle2ToDongle3Click);
      // 
      // comboBoxDongle2x
      // 
      this.comboBoxDongle2x.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDongle2x.FormattingEnabled = true;
      this.comboBoxDongle2x.Location = new System.Drawing.Point(51, 66);
      this.comboBoxDongle2x.Name = "comboBoxDongle2x";
      this.comboBoxDongle2x.Size = new System.Drawing.Size(195, 21);
      this.comboBoxDongle2x.TabIndex = 0;
      this.comboBoxDongle2x.SelectedIndexChanged += new System.EventHandler(this.ComboBoxDongle2XSelectedIndexChanged);
      // 
      // groupBoxVerifyServer
      // 
      this.groupBoxVerifyServer.Controls.Add(this.buttonVerifyTornetecServer);
      this.groupBoxVerifyServer.Controls.Add(this.buttonRefreshDongle);
      this.groupBoxVerifyServer.Location = new System.Drawing.Point(12, 12);
      this.groupBoxVerifyServer.Name = "groupBoxVerifyServer";
      this.groupBoxVerifyServer.Size = new System.Drawing.Size(516, 55);
      this.groupBoxVerifyServer.TabIndex = 12;
      this.groupBoxVerifyServer.TabStop = false;
      this.groupBoxVerifyServer.Text = "Preparation";
      // 
      // buttonVerifyTornetecServer
      // 
      this.buttonVerifyTornetecServer.Location = new System.Drawing.Point(9, 19);
      this.buttonVerifyTornetecServer.Name = "buttonVerifyTornetecServer";
      this.buttonVerifyTornetecServer.Size = new System.Drawing.Size(240, 23);
      this.buttonVerifyTornetecServer.TabIndex = 0;
      this.buttonVerifyTornetecServer.Text = "Verify Connection to torneTec Server";
      this.buttonVerifyTornetecServer.UseVisualStyleBackColor = true;
      this.buttonVerifyTornetecServer.Click += new System.EventHandler(this.ButtonVerifyTornetecServerClick);
      // 
      // groupBoxDongle2ToDongle3
      // 
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle3Serial);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.textBoxDongle3Name);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle3Name);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.textBoxDongle2Name);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle2Name);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle2Serial);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle3x);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.comboBoxDongle2x);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.buttonMigrateDongle2ToDongle3);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.comboBoxDongle3x);
      this.groupBoxDongle2ToDongle3.Controls.Add(this.labelDongle2x);
      this.groupBoxDongle2ToDongle3.Location = new System.Drawing.Point(12, 73);
      this.groupBoxDongle2ToDongle3.Name = "groupBoxDongle2ToDongle3";
      this.groupBoxDongle2ToDongle3.Size = new System.Drawing.Size(516, 156);
      this.groupBoxDongle2ToDongle3.TabIndex = 13;
      this.groupBoxDongle2ToDongle3.TabStop = false;
      this.groupBoxDongle2ToDongle3.Text = "Migration";
      // 
      // labelDongle3Serial
      // 
      this.labelDongle3Serial.AutoSize = true;
      this.labelDongle3Serial.Location = new System.Drawing.Point(268, 66);
      this.labelDongle3Serial.Name = "labelDongle3Serial";
      this.labelDongle3Serial.Size = new System.Drawing.Size(36, 13);
      this.labelDongle3Serial.TabIndex = 18;
      this.labelDongle3Serial.Text = "Serial:";
      // 
      // textBoxDongle3Name
      // 
      this.textBoxDongle3Name.Location = new System.Drawing.Point(312, 40);
      this.textBoxDongle3Name.Name = "textBoxDongle3Name";
      this.textBoxDongle3Name.ReadOnly = true;
      this.textBoxDongle3Name.Size = new System.Drawing.Size(195, 20);
      this.textBoxDongle3Name.TabIndex = 17;
      // 
      // labelDongle3Name
      // 
      this.labelDongle3Name.AutoSize = true;
      this.labelDongle3Name.Location = new System.Drawing.Point(268, 40);
      this.labelDongle3Name.Name = "labelDongle3Name";
      this.labelDongle3Name.Size = new System.Drawing.Size(38, 13);
      this.labelDongle3Name.TabIndex = 16;
      this.labelDongle3Name.Text = "Name:";
      // 
      // textBoxDongle2Name
      // 
      this.textBoxDongle2Name.Location = new System.Drawing.Point(51, 40);
      this.textBoxDongle2Name.Name = "textBoxDongle2Name";
      this.textBoxDongle2Name.ReadOnly = true;
      this.textBoxDongle2Name.Size = new System.Drawing.Size(195, 20);
      this.textBoxDongle2Name.TabIndex = 15;
      // 
      // labelDongle2Name
      // 
      this.labelDongle2Name.AutoSize = true;
      this.labelDongle2Name.Location = new System.Drawing.Point(6, 40);
      this.labelDongle2Name.Name = "labelDongle2Name";
      this.labelDongle2Name.Size = new System.Drawing.Size(38, 13);
      this.labelDongle2Name.TabIndex = 14;
      this.labelDongle2Name.Text = "Name:";
      // 
      // labelDongle2Serial
      // 
      this.labelDongle2Serial.AutoSize = true;
      this.labelDongle2Serial.Location = new System.Drawing.Point(6, 66);
      this.labelDongle2Serial.Name = "labelDongle2Serial";
      this.labelDongle2Serial.Size = new System.Drawing.Size(36, 13);
      this.labelDongle2Serial.TabIndex = 13;
      this.labelDongle2Serial.Text = "Serial:";
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(537, 236);
      this.Controls.Add(this.groupBoxVerifyServer);
      this.Controls.Add(this.groupBoxDongle2ToDongle3);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MainForm";
      this.Text = "torneTec Dongle Migration";
      this.groupBoxVerifyServer.ResumeLayout(false);
      this.groupBoxDongle2ToDongle3.ResumeLayout(false);
      this.groupBoxDongle2ToDongle3.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    // Needed for the form designer.
    private IContainer components;
    private Label labelDongle3x;
    /// <summary>
    /// Holds only containers whose serial starts with "3-"; the handlers cast SelectedItem and
    /// Items back to CmContainer.
    /// </summary>
    private ComboBox comboBoxDongle3x;
    private Label labelDongle2x;
    private Button buttonRefreshDongle;
    private Button buttonMigrateDongle2ToDongle3;
    /// <summary>
    /// Holds only containers whose serial starts with "2-"; this is the dongle that the migration
    /// deactivates.
    /// </summary>
    private ComboBox comboBoxDongle2x;
    private GroupBox groupBoxVerifyServer;
    private Button buttonVerifyTornetecServer;
    private GroupBox groupBoxDongle2ToDongle3;
    private Label labelDongle3Serial;
    /// <summary>
    /// Read-only; the selection handler fills it with the Name of the selected target container.
    /// </summary>
    private TextBox textBoxDongle3Name;
    private Label labelDongle3Name;
    /// <summary>
    /// Read-only; the selection handler fills it with the Name of the selected source container.
    /// </summary>
    private TextBox textBoxDongle2Name;
    private Label labelDongle2Name;
    private Label labelDongle2Serial;
  }
}
