/*
 * Runs the main window of a password store whose entries are read from a plain file at the
 * settings' storage path and encrypted to a copy at that path plus an extension. On show it starts
 * empty on a first run, loads leftover plain data when no encrypted copy exists, or asks for the
 * master password and decrypts the copy. The storage and favorites managers get this form as their
 * IView and call its explicit members to keep the list and the Favorites menu current. Manual
 * encrypt, minimizing, a session lock, an idle timer and closing all re-encrypt; all but closing
 * also drop the managers and lock the menus until a decrypt.
 */
namespace Ylva
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// The managers are handed this form and reach it only through the explicit IView members
    /// below. Every list row and every Favorites menu item carries its StorageEntry in Tag, and all
    /// lookups match on that entry's GuidID.
    /// </summary>
    internal class MainWindow : Form, IView
    {
        #region Private Fields

        private Settings? _settings;             // Loaded from disk and preserved on exit
        private StorageManager? _storageManager; // The current db with help methods
        /// <summary>
        /// Built from _storageManager in InitializeAndDisplayData. Both fields are null before that
        /// call and again after a successful EncryptSession, which is why several handlers test
        /// _storageManager for null before encrypting.
        /// </summary>
        private FavoriteManager? _favoriteManager;
        /// <summary>
        /// Used for both directions of file encryption. After a call, GetLastErrorMessage explains
        /// a failure and IsDataTampered reports the integrity result of a decrypt.
        /// </summary>
        private EncryptionAES? _aesMachine;
        private EncryptionSession? _aesSession;  // Holds master password in clear-text for current session
        /// <summary>
        /// Idle timer for automatic encryption. It is configured and started only by
        /// StartBackgroundTimerForEncryption or RestartEncryptionTimer, never in the constructor.
        /// </summary>
        private Timer? _timer;
        /// <summary>
        /// Kept in a field so that Dispose can remove the same delegate from the static
        /// SystemEvents.SessionSwitch event; a static event subscription otherwise keeps the form
        /// reachable after it closes.
        /// </summary>
        private SessionSwitchEventHandler? _sessionSwitch;
        private System.ComponentModel.IContainer? components;
        private MainMenu? mainMenu1;
        private MenuItem? menuFile;
        private MenuItem? menuEntry;
        private MenuItem? menuFavorites;
        private MenuItem? menuHelp;
        private StatusStrip? statusStrip1;
        private ToolStripStatusLabel? statusMessage;
        private Panel? panel1;
        private TextBox? textBoxSearch;
        private Panel? panel2;
        private ListView? listViewEntries;
        private MenuItem? menuItemPreferences;
        private MenuItem? menuItemExit;
        private MenuItem? menuItemAddNewEntry;
        private MenuItem? menuItemEditEntry;
        private MenuItem? menuItemDeleteEntry;
        private MenuItem? menuItem5;
        private MenuItem? menuItemCopyPassword;
        private MenuItem? menuItemCopyUsername;
        private MenuItem? menuItemCopyUrl;
        private MenuItem? menuSecurity;
        private MenuItem? menuItemEncrypt;
        private MenuItem? menuItemDecrypt;
        private MenuItem? menuItem9;
        private MenuItem? menuItemChangeMasterPassphrase;
        private MenuItem? menuItem1;
        private MenuItem? menuItemAddToFavorites;
        private MenuItem? menuItemRemoveFromFavorites;
        private MenuItem? menuItemAboutYlva;
        private ColumnHeader? columnHeaderTitle;
        private ColumnHeader? columnHeaderTimestamp;
        private MenuItem? menuItemShowHiddenEntries;
        private ContextMenu? contextMenuEntries;
        private MenuItem? menuItemContextEditEntry;
        private MenuItem? menuItemContextDeleteEntry;
        private MenuItem? menuItem7;
        private MenuItem? menuItemContextCopyPassword;
        private MenuItem? menuItemContextCopyUsername;
        private MenuItem? menuItemContextCopyURL;
        private MenuItem? menuItem12;
        private MenuItem? menuItemContextAddToFavorites;
        private MenuItem? menuItemContextRemoveFromFavorites;
        private MenuItem? menuItem4;
        private MenuItem? menuItem6;
        private MenuItem? menuItemUnhide;
        private MenuItem? menuItem8;
        private MenuItem? menuItemEntryUnhide;
        private MenuItem? menuItemPasswordAsQRCode;
        private MenuItem? menuItemContextPasswordAsQRCode;
        private MenuItem? menuItemHomepage;
        private MenuItem? menuItemDuplicateEntry;
        private MenuItem? menuItemContextDuplicate;
        private MenuItem? menuItemExportEntries;
        private MenuItem? menuItemImportEntries;
        private MenuItem? menuItem10;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// The order matters here. InitializeComponent must run first because the next lines read
        /// the Handle of controls it creates. Settings must be loaded before any handler runs,
        /// since Resize, Shown and the timer all dereference _settings with !.
        /// </summary>
        internal MainWindow()
        {
            InitializeComponent();
            Font = SystemFonts.MessageBoxFont;
            BackColor = Color.White;

            // If the following is not set and windows reports less then 100% text size, things gets messed up.
            AutoScaleMode = AutoScaleMode.Dpi;

            // Reading Handle forces the native list view window to exist, so the native theme can
            // be applied before the form is first shown.
            NativeHelpers.ListViewTheme.SetNative(listViewEntries.Handle);

            // Same handle requirement as above; the placeholder text is set on the native edit
            // control of the search box.
            NativeHelpers.TextBoxPlaceHolder.Set(textBoxSearch.Handle, "Type to search...");

            _aesMachine = new EncryptionAES();
            _aesSession = new EncryptionSession();
            _settings = new Settings();
            // Load fills FirstRun, StoragePath and the timer and encryption options that
            // MainWindow_Shown and the encryption paths read later.
            _settings.Load();

            // A Windows Forms timer raises Tick on the UI thread, so the tick handler can touch
            // controls and open forms directly. The timer stays stopped until data is loaded.
            _timer = new Timer();
            _timer.Tick += new EventHandler(_timer_Tick);
            _sessionSwitch = new SessionSwitchEventHandler(SessionEventsCheck);
            // SessionSwitch is raised by the system, for example when the workstation locks. The
            // subscription is undone in Dispose.
            SystemEvents.SessionSwitch += _sessionSwitch;

            // Nothing is selected and no session exists yet, so this first call disables every
            // entry action and the Decrypt item.
            HandleMenuItemsStatus();
        }

        #endregion Internal Constructors

        #region Private Methods

        private void MainWindow_Resize(object sender, EventArgs e)
        {
            // A column width of -2 asks the list view to size the last column to fill the
            // remaining client width, so the timestamp column tracks the window width.
            listViewEntries.Columns[listViewEntries.Columns.Count - 1].Width = -2;

            // The _storageManager check skips a session that is already encrypted, because
            // EncryptSession nulls the manager on success and would dereference it here.
            if (_settings!.EncryptOnMinimize && WindowState == FormWindowState.Minimized && _storageManager != null)
            {
                EncryptSession();
            }
        }

        /// <summary>
        /// The steps run in order: write in-memory entries to the plain file, save settings, then
        /// encrypt the plain file. The encrypted copy therefore includes the latest edits. Unlike
        /// EncryptSession, this path does not clear memory or null the managers.
        /// </summary>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_storageManager != null)
            {
                _ = _storageManager.Preserve(true);
            }

            if (!_settings!.Save())
            {
                _ = MessageBox.Show(this, "Unable to preserve settings.", "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // A null master password means the session is already encrypted or no password was
            // ever set, as on a first run with no entries added. In either case nothing is
            // encrypted on exit.
            if (_aesSession!.MasterPassword != null && File.Exists(_settings.StoragePath))
            {
                Cursor = Cursors.WaitCursor;

                // The output name is StoragePath plus ENCRYPTED_FILE_EXTENSION. MainWindow_Shown
                // and DecryptSession look for the encrypted copy under that same name.
                if (!_aesMachine!.EncryptFile(_aesSession.MasterPassword, _settings.StoragePath, _settings.StoragePath + EncryptionConstants.ENCRYPTED_FILE_EXTENSION))
                {
                    _ = MessageBox.Show(this, _aesMachine.GetLastErrorMessage(), "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                Cursor = Cursors.Default;
            }
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds both managers over the current settings and fills the Favorites menu. This is
        /// called at startup, from crash recovery and after every successful decrypt. It appends to
        /// menuFavorites without clearing it first.
        /// </summary>
        private void InitializeAndDisplayData()
        {
            // The manager receives this form as its view, so its later calls come back through the
            // IView members below.
            _storageManager = new StorageManager(this, _settings!);
            // A load error is only reported. Construction continues, and the favorites loop runs
            // over whatever StorageInstance holds.
            if (_storageManager.LastErrorMessage != null)
            {
                _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            _favoriteManager = new FavoriteManager(_storageManager, this);

            // Add favorites to menu
            foreach (StorageEntry entry in _storageManager.StorageInstance!.Favorites)
            {
                ((IView)this).AddToFavoritesMenu(entry);
            }
        }

        /// <summary>
        /// The timer is only started when it is not already running, so repeated calls do not reset
        /// a countdown in progress. Example: EncryptionTimerInMinutes = 5 gives 300000 ms.
        /// Timer.Interval rejects values below 1, so the setting must be a positive number of
        /// minutes.
        /// </summary>
        private void StartBackgroundTimerForEncryption()
        {
            if (!_timer!.Enabled)
            {
                _timer.Interval = (int)(TimeSpan.FromMinutes(_settings!.EncryptionTimerInMinutes)).TotalMilliseconds;
                _timer.Start();
            }
        }

        /// <summary>
        /// This only stops the timer; it does not touch the interval, which the next start sets
        /// again.
        /// </summary>
        private void StopBackgroundTimerForEncryption()
        {
            if (_timer!.Enabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Only SessionLock reacts. Unlock, logoff and the other switch reasons are ignored. The
        /// null check skips a session that is already encrypted.
        /// </summary>
        private void SessionEventsCheck(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock && _storageManager != null)
            {
                EncryptSession();
            }
        }

        /// <summary>
        /// Unlike StartBackgroundTimerForEncryption, this applies the new interval and starts the
        /// timer unconditionally, even while the session is encrypted. The tick handler's
        /// _storageManager check then makes those ticks do nothing.
        /// </summary>
        void IView.RestartEncryptionTimer(int newIntervalInMinutes)
        {
            StopBackgroundTimerForEncryption();
            _timer!.Interval = (int)(TimeSpan.FromMinutes(newIntervalInMinutes)).TotalMilliseconds;
            _timer.Start();
        }

        /// <summary>
        /// Writes the in-memory entries to the plain file for an IView caller. A failure shows the
        /// manager's LastErrorMessage.
        /// </summary>
        void IView.PreserveDataToDisk()
        {
            if (!_storageManager!.Preserve(true))
            {
                _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The storage manager does the deletion; this method only reports its LastErrorMessage
        /// when the call returns false.
        /// </summary>
        void IView.RemoveDataFromDisk()
        {
            if (!_storageManager!.RemoveDataFromDisk())
            {
                _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Form.ActiveForm is null when none of this application's forms has focus, so an idle tick
        /// while the user works in the window does nothing. After encrypting, the timer stops and
        /// only DecryptSession or RestartEncryptionTimer starts it again. With AutoEncrypt off,
        /// ticks keep firing with no effect.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            /*
              I'm consciously assuming that after a period of no user interaction with the main program window, it is safe to
              encrypt the session; as every open dialog form will be closed
            */
            if ((ActiveForm == null) && _settings!.AutoEncrypt && _storageManager != null)
            {
                EncryptSession();
                StopBackgroundTimerForEncryption();
            }
        }

        /// <summary>
        /// Reached when this is not a first run and no encrypted copy exists. A plain file at
        /// StoragePath then means the last run ended without encrypting.
        /// </summary>
        private void TryToRecoverFromCrash()
        {
            if (File.Exists(_settings!.StoragePath))
            {
                InitializeAndDisplayData();
                // The fixed password is set after the managers exist, so the next EncryptSession
                // or FormClosing encrypts the recovered data under it until the user changes it.
                _aesSession!.MasterPassword = "ylva";
                _ = MessageBox.Show(this, "Due to an application crash unencrypted data was found. Ylva loaded it and set the current master password to \"ylva\". You may (and should change) it from Security->\"Change Master Password...\".", "Ylva Warning.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // Nothing is on disk, as a session killed with decrypted data kept off disk
                // leaves it: the store starts empty, as on a first run.
                InitializeAndDisplayData();
            }

            // The timer is started even when nothing was loaded. EncryptSession does nothing
            // until a master password is set.
            StartBackgroundTimerForEncryption();
        }

        /// <summary>
        /// Startup has three paths: a first run loads empty storage with no password; a missing
        /// encrypted copy goes to crash recovery; otherwise the user is asked for the master
        /// password. Example: FirstRun false with only the plain file present takes the recovery
        /// path and loads it under the fixed password.
        /// </summary>
        private void MainWindow_Shown(object sender, EventArgs e)
        {
            if (_settings!.FirstRun)
            {
                InitializeAndDisplayData();
            }
            else
            {
                // The decision rests only on the encrypted copy's existence; the plain file is
                // checked inside TryToRecoverFromCrash.
                if (!File.Exists(_settings.StoragePath + EncryptionConstants.ENCRYPTED_FILE_EXTENSION))
                {
                    TryToRecoverFromCrash();
                }
                else
                {
                    // Cancelling this dialog closes the window, and FormClosing then finds no
                    // master password and encrypts nothing.
                    PasswordDialog dlg = new PasswordDialog("Master Password");
                    DialogResult result = dlg.ShowDialog(this);
                    if (result == DialogResult.OK)
                    {
                        Cursor = Cursors.WaitCursor;
                        // FirstRun is cleared before the decrypt is tried, so it stays false even
                        // when the password turns out to be wrong.
                        _settings.FirstRun = false;

                        // The decrypted output is written to StoragePath, the same plain path that
                        // InitializeAndDisplayData's storage manager is built for.
                        if (!_aesMachine!.DecryptFile(dlg.MasterPassword!, _settings.StoragePath + EncryptionConstants.ENCRYPTED_FILE_EXTENSION, _settings.StoragePath))
                        {
                            _ = MessageBox.Show(this, "Something went wrong. Incorrect password?", "Ylva Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // On failure no managers are built. The window stays in the encrypted
                            // menu state with only Decrypt enabled, so the user can retry.
                            SetMenuItemStatesForEncryptedSession(true);
                            statusMessage!.Text = "Encrypted";
                        }
                        else
                        {
                            // Tampering only triggers a warning; the password is still accepted
                            // and the data is still loaded.
                            if (_aesMachine.IsDataTampered)
                            {
                                _ = MessageBox.Show(this, "Data tampering detected.You should not trust the data.", "Ylva warning.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            // The password is stored before the managers are built, so an idle
                            // tick that fires right after loading can already encrypt.
                            _aesSession!.MasterPassword = dlg.MasterPassword;
                            InitializeAndDisplayData();
                        }

                        Cursor = Cursors.Default;
                    }
                    else
                    {
                        Close();
                    }

                    // This runs after success, after a failed decrypt and even after the Close
                    // above. The tick handler's _storageManager check keeps the failed case
                    // harmless. The first-run branch does not start the timer here.
                    StartBackgroundTimerForEncryption();
                }
            }
        }

        /// <summary>
        /// With no master password yet, as on a first run, adding an entry first requires choosing
        /// one. Cancelling that dialog adds nothing and leaves FirstRun unchanged.
        /// </summary>
        private void menuItemAddNewEntry_Click(object sender, EventArgs e)
        {
            if (_aesSession!.MasterPassword == null)
            {
                SetPasswordDialog dlg = new SetPasswordDialog(null, false);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // FirstRun is cleared only once a password exists, so a first run that never
                    // sets one starts as a first run again next time.
                    _settings!.FirstRun = false;
                    _aesSession.MasterPassword = dlg.MasterPassword;
                    AddEditDialog aedlg = new AddEditDialog(_storageManager!);
                    _ = aedlg.ShowDialog();
                    aedlg.Dispose();
                }
                dlg.Dispose();
            }
            else
            {
                AddEditDialog aedlg = new AddEditDialog(_storageManager!);
                _ = aedlg.ShowDialog(this);
                aedlg.Dispose();
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form sees these keys even while the
        /// list or the search box has focus.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3)
            {
                _ = textBoxSearch!.Focus();
            }

            if (e.KeyCode == Keys.Escape)
            {
                // Clearing the text raises TextChanged, which resets every row's highlight to
                // white.
                textBoxSearch!.Clear();
                _ = listViewEntries!.Focus();
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Rebuilds the whole list from storage and skips hidden entries. Column order is Title
        /// then Timestamp, matching the two column headers.
        /// </summary>
        void IView.Render(Storage storage)
        {
            listViewEntries!.Items.Clear();

            foreach (StorageEntry entry in storage.Entries)
            {
                if (!entry.Hidden)
                {
                    ListViewItem item = new ListViewItem(entry.Title);
                    _ = item.SubItems.Add(entry.Timestamp);
                    // The row keeps a reference to the entry; Remove, Replace, Hide and the copy
                    // actions all read it back from Tag.
                    item.Tag = entry;
                    _ = listViewEntries.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds a row whether or not the entry is hidden. The show-hidden handler relies on this to
        /// bring hidden entries back into the list.
        /// </summary>
        void IView.Add(StorageEntry entry)
        {
            // Skip ListView update when Entry.Hide is true; if entry is hidden from now on, user needs to Ctrl+H to bring it back to listview
            ListViewItem item = new ListViewItem(entry.Title);
            _ = item.SubItems.Add(entry.Timestamp);
            item.Tag = entry;
            _ = listViewEntries!.Items.Add(item);
        }

        /// <summary>
        /// Matching uses GuidID rather than reference equality, because Replace swaps the Tag
        /// object and a caller may hold a different instance of the same entry.
        /// </summary>
        void IView.Remove(StorageEntry entry)
        {
            foreach (ListViewItem item in listViewEntries!.Items)
            {
                if (((StorageEntry)item.Tag).GuidID!.Equals(entry.GuidID))
                {
                    int index = item.Index;
                    // The loop breaks straight after the removal, so enumeration never continues
                    // over the changed item collection.
                    listViewEntries.Items.RemoveAt(index);

                    /*
                      Handle favorites w.r.t to listview changes, but no need to refresh the whole menu
                      Objective: remove from menu and favorites list in storage object
                    */
                    _favoriteManager!.RemoveFromFavorite(entry);

                    break;
                }
            }
        }

        /// <summary>
        /// Updates the row in place, so its position and selection survive an edit. SubItems[0] is
        /// the row's own text, which is the Title column.
        /// </summary>
        void IView.Replace(StorageEntry oldEntry, StorageEntry newEntry)
        {
            foreach (ListViewItem item in listViewEntries!.Items)
            {
                if (((StorageEntry)item.Tag).GuidID!.Equals(oldEntry.GuidID))
                {
                    int index = item.Index;
                    listViewEntries.Items[index].Tag = newEntry;
                    listViewEntries.Items[index].SubItems![0].Text = newEntry.Title;
                    listViewEntries.Items[index].SubItems[1].Text = newEntry.Timestamp;

                    /*
                      Handle favorites w.r.t to changes, but no need to add / delete items to the menu
                      Objective: update title entry in menu and favorites list in storage
                    */
                    _favoriteManager!.UpdateFavorite(oldEntry, newEntry);
                    break;
                }
            }
        }

        /// <summary>
        /// When show-hidden is on, the row stays and only the status bar explains why. Otherwise
        /// the row is removed, the entry stays in storage, and it also leaves the favorites.
        /// </summary>
        void IView.Hide(StorageEntry entry)
        {
            if (!menuItemShowHiddenEntries!.Checked)
            {
                foreach (ListViewItem item in listViewEntries!.Items)
                {
                    if (((StorageEntry)item.Tag).GuidID!.Equals(entry.GuidID))
                    {
                        item.Remove(); // We don't want to delete an entry; just hide it
                        _favoriteManager!.RemoveFromFavorite(entry);

                        break;
                    }
                }
            }
            else
            {
                statusMessage!.Text = "Entry will be hide when \"Show Hidden Entries\" is unchecked from the menu.";
            }
        }

        /// <summary>
        /// Every item in menuFavorites comes from AddToFavoritesMenu, so the Tag cast to
        /// StorageEntry holds. The break stops enumeration right after the collection changes.
        /// </summary>
        void IView.RemoveFavoriteFromMenu(StorageEntry entry)
        {
            foreach (MenuItem menuItem in menuFavorites!.MenuItems)
            {
                if (((StorageEntry)menuItem.Tag).GuidID!.Equals(entry.GuidID))
                {
                    menuFavorites.MenuItems.Remove(menuItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the title text and Tag change; the menu item and its position stay, so the
        /// Favorites menu keeps its order.
        /// </summary>
        void IView.UpdateFavorite(StorageEntry oldEntry, StorageEntry newEntry)
        {
            foreach (MenuItem menuItem in menuFavorites!.MenuItems)
            {
                if (((StorageEntry)menuItem.Tag).GuidID!.Equals(oldEntry.GuidID))
                {
                    menuItem.Text = newEntry.Title;
                    /*
                      Since dealing with an object reference we want to point to the new one, but we will
                      point to the old one if we do not do an explicit reference assignment.
                    */
                    menuItem.Tag = newEntry;
                    break;
                }
            }
        }

        /// <summary>
        /// Menu items are appended in call order. InitializeAndDisplayData adds them in the order
        /// of StorageInstance.Favorites.
        /// </summary>
        void IView.AddToFavoritesMenu(StorageEntry entry)
        {
            MenuItem menuItem = new MenuItem(entry.Title)
            {
                Tag = entry // We keep a reference to the storage entry object here, use it later to retrieve info about entry
            };
            menuItem.Click += new EventHandler(OneFavoriteItem_Click);
            _ = menuFavorites!.MenuItems.Add(menuItem);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The sender is always one of the menu items created in AddToFavoritesMenu, whose Tag is
        /// set to an entry.
        /// </summary>
        private void OneFavoriteItem_Click(object? sender, EventArgs e)
        {
            MenuItem? currentItem = (MenuItem?)sender;
            StorageEntry? entry = (StorageEntry?)currentItem!.Tag;

            /*
              Shortcut: if entry has a password, we copy it to the clipboard and return to the user without further
              interaction; otherwise we open a dialog box.
            */
            if (entry!.Password != "")
            {
                SetPasswordToClipboard(entry);
            }
            else
            {
                ShowEditDialog(entry);
            }
        }

        /*
          Context-sensitive updates that enables/disables menu items based on whether or not there is an entry
          selected in listview
        */
        private void HandleMenuItemsStatus()
        {
            // Decrypt is switched off on every call. Only
            // SetMenuItemStatesForEncryptedSession(true) switches it on.
            menuItemDecrypt!.Enabled = false;
            if (listViewEntries!.SelectedItems.Count == 0)
            {
                menuItemAddToFavorites!.Enabled = false;
                menuItemRemoveFromFavorites!.Enabled = false;
                menuItemCopyPassword!.Enabled = false;
                menuItemCopyUrl!.Enabled = false;
                menuItemCopyUsername!.Enabled = false;
                menuItemEditEntry!.Enabled = false;
                menuItemDeleteEntry!.Enabled = false;
                menuItemEntryUnhide!.Enabled = false;
                menuItemPasswordAsQRCode!.Enabled = false;
                menuItemDuplicateEntry!.Enabled = false;
                menuItemUnhide!.Enabled = false;
                menuItemContextAddToFavorites!.Enabled = false;
                menuItemContextRemoveFromFavorites!.Enabled = false;
                menuItemContextCopyPassword!.Enabled = false;
                menuItemContextCopyURL!.Enabled = false;
                menuItemContextCopyUsername!.Enabled = false;
                menuItemContextEditEntry!.Enabled = false;
                menuItemContextDeleteEntry!.Enabled = false;
                menuItemContextPasswordAsQRCode!.Enabled = false;
                menuItemContextDuplicate!.Enabled = false;
            }
            else
            {
                // Hide/Unhide is enabled before the entry is fetched. The null-entry branch below
                // turns it off again.
                menuItemEntryUnhide!.Enabled = true;
                menuItemUnhide!.Enabled = true;
                StorageEntry? entry = GetCurrentSelectedEntry();
                if (entry != null)
                {
                    // Only an empty string disables these items; a null Password counts as present
                    // here.
                    if (entry.Password == "")
                    {
                        menuItemCopyPassword!.Enabled = false;
                        menuItemContextCopyPassword!.Enabled = false;
                        menuItemPasswordAsQRCode!.Enabled = false;
                        menuItemContextPasswordAsQRCode!.Enabled = false;
                    }
                    else
                    {
                        menuItemCopyPassword!.Enabled = true;
                        menuItemContextCopyPassword!.Enabled = true;
                        menuItemPasswordAsQRCode!.Enabled = true;
                        menuItemContextPasswordAsQRCode!.Enabled = true;
                    }

                    if (entry.User == "")
                    {
                        menuItemCopyUsername!.Enabled = false;
                        menuItemContextCopyUsername!.Enabled = false;
                    }
                    else
                    {
                        menuItemCopyUsername!.Enabled = true;
                        menuItemContextCopyUsername!.Enabled = true;
                    }

                    if (entry.Url == "")
                    {
                        menuItemCopyUrl!.Enabled = false;
                        menuItemContextCopyURL!.Enabled = false;
                    }
                    else
                    {
                        menuItemCopyUrl!.Enabled = true;
                        menuItemContextCopyURL!.Enabled = true;
                    }

                    // A selection exists only while the list is filled, which happens only after
                    // InitializeAndDisplayData, so _favoriteManager is set here.
                    if (_favoriteManager!.IsFavorite(entry))
                    {
                        menuItemAddToFavorites!.Enabled = false;
                        menuItemRemoveFromFavorites!.Enabled = true;
                        menuItemContextRemoveFromFavorites!.Enabled = true;
                        menuItemContextAddToFavorites!.Enabled = false;
                    }
                    else
                    {
                        menuItemAddToFavorites!.Enabled = true;
                        menuItemRemoveFromFavorites!.Enabled = false;
                        menuItemContextRemoveFromFavorites!.Enabled = false;
                        menuItemContextAddToFavorites!.Enabled = true;
                    }

                    // The same two items serve both directions; their caption follows the selected
                    // entry's Hidden flag.
                    if (entry.Hidden)
                    {
                        menuItemUnhide!.Text = "Unhide";
                        menuItemEntryUnhide!.Text = "Unhide";
                    }
                    else
                    {
                        menuItemUnhide!.Text = "Hide";
                        menuItemEntryUnhide!.Text = "Hide";
                    }

                    menuItemEditEntry!.Enabled = true;
                    menuItemDeleteEntry!.Enabled = true;
                    menuItemContextEditEntry!.Enabled = true;
                    menuItemContextDeleteEntry!.Enabled = true;
                    menuItemContextDuplicate!.Enabled = true;
                    menuItemDuplicateEntry!.Enabled = true;
                }
                else
                {
                    // We should not really land here, but who knows
                    menuItemAddToFavorites!.Enabled = false;
                    menuItemRemoveFromFavorites!.Enabled = false;
                    menuItemCopyPassword!.Enabled = false;
                    menuItemCopyUrl!.Enabled = false;
                    menuItemCopyUsername!.Enabled = false;
                    menuItemEditEntry!.Enabled = false;
                    menuItemDeleteEntry!.Enabled = false;
                    menuItemEntryUnhide!.Enabled = false;
                    menuItemPasswordAsQRCode!.Enabled = false;
                    menuItemUnhide!.Enabled = false;
                    menuItemContextAddToFavorites!.Enabled = false;
                    menuItemContextRemoveFromFavorites!.Enabled = false;
                    menuItemContextCopyPassword!.Enabled = false;
                    menuItemContextCopyURL!.Enabled = false;
                    menuItemContextCopyUsername!.Enabled = false;
                    menuItemContextEditEntry!.Enabled = false;
                    menuItemContextDeleteEntry!.Enabled = false;
                    menuItemContextPasswordAsQRCode!.Enabled = false;
                }
            }
        }

        private void listViewEntries_SelectedIndexChanged(object sender, EventArgs e)
        {
            HandleMenuItemsStatus();
        }

        /// <summary>
        /// Returns an entry only when exactly one row is selected and null otherwise. Callers that
        /// use ! are reached only through menu items HandleMenuItemsStatus enables for a selection.
        /// </summary>
        private StorageEntry? GetCurrentSelectedEntry()
        {
            return listViewEntries!.SelectedItems.Count == 1 ? (StorageEntry)listViewEntries.SelectedItems[0].Tag : null;
        }

        private void ShowEditDialog(StorageEntry oldEntry)
        {
            // The dialog works through the storage manager, which is expected to report changes
            // back through IView.Replace.
            AddEditDialog editDialog = new AddEditDialog(_storageManager!, oldEntry);
            if (editDialog.ShowDialog() == DialogResult.OK)
            {
                // After an edit, the password, user or URL may have become empty or filled, so the
                // enable states are worked out again.
                HandleMenuItemsStatus(); // Force context update
            }
            editDialog.Dispose();
        }

        private void EditEntry()
        {
            StorageEntry? currentItemData = GetCurrentSelectedEntry();
            ShowEditDialog(currentItemData!);
        }

        private void DuplicateEntry()
        {
            StorageEntry? currentItemData = GetCurrentSelectedEntry();
            // The manager's return value is discarded; no error message is shown for this action.
            _ = _storageManager!.Duplicate(currentItemData!);
        }

        private void menuItemEditEntry_Click(object sender, EventArgs e)
        {
            EditEntry();
        }

        private void DeleteEntry()
        {
            StorageEntry? currentItemData = GetCurrentSelectedEntry();
            // The confirm dialog offers a plain delete or a hide; HideOnly chooses between them
            // only after Yes is pressed.
            ConfirmDialog dialog = new ConfirmDialog("Delete Entry", currentItemData!.Title!, currentItemData.Timestamp!);
            if (dialog.ShowDialog() == DialogResult.Yes)
            {
                // We don't want to delete, just hide it
                if (dialog.HideOnly)
                {
                    // Hide goes through the storage manager, which in turn reaches IView.Hide to
                    // update the list and favorites.
                    if (!_storageManager!.Hide(currentItemData))
                    {
                        _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (!_storageManager!.Delete(currentItemData))
                {
                    _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void menuItemDeleteEntry_Click(object sender, EventArgs e)
        {
            DeleteEntry();
        }

        /// <summary>
        /// The empty-password check repeats here because favorite clicks and double clicks reach
        /// this method without going through the menu enable rules.
        /// </summary>
        private void SetPasswordToClipboard(StorageEntry entry)
        {
            if (entry.Password != "")
            {
                Clipboard.SetText(entry.Password!);
                statusMessage!.Text = entry.Title + " password copied to clipboard";
            }
            else
            {
                statusMessage!.Text = entry.Title + " has no password";
            }
        }

        private void CopyPassword()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            SetPasswordToClipboard(entry!);
        }

        private void CopyUsername()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            // The Copy Username items are enabled only when User is non-empty, so this runs with a
            // real value.
            Clipboard.SetText(entry!.User!);
            statusMessage!.Text = entry.Title + " username copied to clipboard";
        }

        private void CopyUrl()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            Clipboard.SetText(entry!.Url!);
            statusMessage!.Text = entry.Title + " URL copied to clipboard";
        }

        private void menuItemCopyPassword_Click(object sender, EventArgs e)
        {
            CopyPassword();
        }

        private void menuItemCopyUsername_Click(object sender, EventArgs e)
        {
            CopyUsername();
        }

        private void menuItemCopyUrl_Click(object sender, EventArgs e)
        {
            CopyUrl();
        }

        /// <summary>
        /// The menu states are recomputed afterwards so that Add and Remove swap their enabled
        /// states.
        /// </summary>
        private void AddToFavorites()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            _favoriteManager!.AddAsFavorite(entry!);
            HandleMenuItemsStatus();
        }

        private void RemoveFromFavorites()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            _favoriteManager!.RemoveFromFavorite(entry!);
            HandleMenuItemsStatus();
        }

        private void menuItemAddToFavorites_Click(object sender, EventArgs e)
        {
            AddToFavorites();
        }

        private void menuItemRemoveFromFavorites_Click(object sender, EventArgs e)
        {
            RemoveFromFavorites();
        }

        /// <summary>
        /// Toggles the check mark and updates the list in place instead of calling Render. Turning
        /// it on appends hidden entries after the visible rows. Turning it off removes every hidden
        /// row.
        /// </summary>
        private void menuItemShowHiddenEntries_Click(object sender, EventArgs e)
        {
            IView view = this;
            if (!menuItemShowHiddenEntries!.Checked)
            {
                menuItemShowHiddenEntries.Checked = true;
                foreach (StorageEntry entry in _storageManager!.StorageInstance!.Entries)
                {
                    if (entry.Hidden)
                    {
                        view.Add(entry);
                    }
                }
            }
            else
            {
                // Checked must be false before the loop, because IView.Hide removes a row only
                // when the item is unchecked; otherwise every call would just set the status
                // message.
                menuItemShowHiddenEntries.Checked = false;
                // Hide removes rows, so the loop walks a copy; the live collection would skip the
                // row after each removed one.
                foreach (ListViewItem item in new System.Collections.ArrayList(listViewEntries!.Items))
                {
                    StorageEntry? storageEntry = (StorageEntry)item.Tag!;
                    if (storageEntry.Hidden)
                    {
                        view.Hide(storageEntry);
                    }
                }
            }

            HandleMenuItemsStatus();
        }

        private void menuItemContextEditEntry_Click(object sender, EventArgs e)
        {
            EditEntry();
        }

        private void menuItemContextDeleteEntry_Click(object sender, EventArgs e)
        {
            DeleteEntry();
        }

        private void menuItemContextCopyPassword_Click(object sender, EventArgs e)
        {
            CopyPassword();
        }

        private void menuItemContextCopyUsername_Click(object sender, EventArgs e)
        {
            CopyUsername();
        }

        private void menuItemContextCopyURL_Click(object sender, EventArgs e)
        {
            CopyUrl();
        }

        private void menuItemContextAddToFavorites_Click(object sender, EventArgs e)
        {
            AddToFavorites();
        }

        private void menuItemContextRemoveFromFavorites_Click(object sender, EventArgs e)
        {
            RemoveFromFavorites();
        }

        private void listViewEntries_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (listViewEntries!.FocusedItem!.Bounds.Contains(e.Location))
                {
                    // The menu appears only when the right click lands on the focused row, so a
                    // click on empty space shows nothing.
                    contextMenuEntries!.Show(listViewEntries, new System.Drawing.Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Search only highlights rows; it never filters them out. Matching is a case-insensitive
        /// substring test on the title after trimming. Example: "mail" colors "Gmail" and "Mailbox"
        /// green. The list scrolls to each match in turn, ending at the last one.
        /// </summary>
        private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {
            string text = textBoxSearch!.Text.Trim();

            if (text == "")
            {
                foreach (ListViewItem item in listViewEntries!.Items)
                {
                    item.BackColor = Color.White;
                }
            }
            else
            {
                foreach (ListViewItem item in listViewEntries!.Items)
                {
                    if (item.Text.ToLower().Contains(text.ToLower()))
                    {
                        item.BackColor = Color.LawnGreen;
                        item.EnsureVisible();
                    }
                    else
                    {
                        item.BackColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Works from the entry's current Hidden flag. The manager's results are ignored here, and
        /// the menu states are recomputed so the Hide/Unhide caption flips.
        /// </summary>
        private void HideOrUnhideEntry()
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            if (entry!.Hidden)
            {
                _storageManager!.SetUnHidden(entry);
                HandleMenuItemsStatus();
            }
            else
            {
                _ = _storageManager!.Hide(entry);
                HandleMenuItemsStatus();
            }
        }

        /// <summary>
        /// Decrypt is always the opposite of the other items. Top-level Entry and Favorites are
        /// disabled as a whole, which also blocks their shortcuts while no managers exist.
        /// </summary>
        private void SetMenuItemStatesForEncryptedSession(bool isEncrypted)
        {
            if (isEncrypted)
            {
                menuEntry!.Enabled = false;
                menuFavorites!.Enabled = false;
                menuItemEncrypt!.Enabled = false;
                menuItemShowHiddenEntries!.Enabled = false;
                menuItemChangeMasterPassphrase!.Enabled = false;
                menuItemDecrypt!.Enabled = true;
                menuItemPreferences!.Enabled = false;
                menuItemExportEntries!.Enabled = false;
                menuItemImportEntries!.Enabled = false;
            }
            else
            {
                menuEntry!.Enabled = true;
                menuFavorites!.Enabled = true;
                menuItemEncrypt!.Enabled = true;
                menuItemShowHiddenEntries!.Enabled = true;
                menuItemChangeMasterPassphrase!.Enabled = true;
                menuItemDecrypt!.Enabled = false;
                menuItemPreferences!.Enabled = true;
                menuItemExportEntries!.Enabled = true;
                menuItemImportEntries!.Enabled = true;
            }
        }

        /// <summary>
        /// Preserve runs first so in-memory changes reach the plain file before it is encrypted.
        /// Encryption happens only for an open session with a plain file on disk. On failure the
        /// list has already been cleared but the managers and password stay, so a later call can
        /// retry.
        /// </summary>
        private void EncryptSession()
        {
            _ = _storageManager!.Preserve(true);
            /*
              Whenever we are dealing with unencrypted data we want to ask ourselves the question whether or not
              the file exists. This goes both for when we want to encrypt a session and when we want to decrypt a session.
            */
            string fileToEncrypt = _settings!.StoragePath;
            string outputFile = _settings.StoragePath + EncryptionConstants.ENCRYPTED_FILE_EXTENSION;

            if (!_aesSession!.IsEncrypted && File.Exists(fileToEncrypt))
            {
                // Close all open forms except this MainWindow
                foreach (Form openForm in Application.OpenForms)
                {
                    // The comparison uses the Name set in InitializeComponent, which keeps this
                    // window open.
                    if (openForm.Name != "MainWindow")
                    {
                        openForm.Close();
                    }
                }

                // Clear entries visually
                listViewEntries!.Items.Clear();

                Cursor = Cursors.WaitCursor;

                if (!_aesMachine!.EncryptFile(_aesSession.MasterPassword, fileToEncrypt, outputFile))
                {
                    _ = MessageBox.Show(this, _aesMachine.GetLastErrorMessage(), "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Cursor = Cursors.Default;
                }
                else
                {
                    Cursor = Cursors.Default;
                    // The password is cleared only after a successful encrypt; decrypting again
                    // requires the user to type it.
                    _aesSession.MasterPassword = null;
                    SetMenuItemStatesForEncryptedSession(true);

                    // Clear favorites in memory/menu
                    _favoriteManager!.ClearFavoritesFromMemory();
                    // Memory is cleared through the managers before their references are dropped,
                    // since afterwards nothing here can reach them.
                    _storageManager.ClearEntriesFromMemory();

                    _storageManager = null;
                    _favoriteManager = null;

                    statusMessage!.Text = "Encrypted";
                }
            }
        }

        /// <summary>
        /// Runs only when the session is encrypted and the encrypted copy exists. Cancelling the
        /// dialog or entering a wrong password leaves everything encrypted. Success follows the
        /// startup path, then re-enables the menus and restarts the idle timer.
        /// </summary>
        private void DecryptSession()
        {
            string filepath = _settings!.StoragePath;
            string inputFile = filepath + EncryptionConstants.ENCRYPTED_FILE_EXTENSION;

            if (_aesSession!.IsEncrypted && File.Exists(inputFile))
            {
                PasswordDialog dlg = new PasswordDialog("Master Password");
                DialogResult result = dlg.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    Cursor = Cursors.WaitCursor;

                    if (!_aesMachine!.DecryptFile(dlg.MasterPassword!, inputFile, filepath))
                    {
                        _ = MessageBox.Show(this, "Something went wrong. Incorrect password?", "Ylva Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Cursor = Cursors.Default;
                    }
                    else
                    {
                        if (_aesMachine.IsDataTampered)
                        {
                            _ = MessageBox.Show(this, "Data tampering detected.You should not trust the data.", "Ylva warning.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        _aesSession.MasterPassword = dlg.MasterPassword;
                        InitializeAndDisplayData();
                        SetMenuItemStatesForEncryptedSession(false);
                        statusMessage!.Text = "Ready";
                        StartBackgroundTimerForEncryption();
                        Cursor = Cursors.Default;
                    }
                }
            }
        }

        private void menuItemUnhide_Click(object sender, EventArgs e)
        {
            HideOrUnhideEntry();
        }

        private void menuItemEntryUnhide_Click(object sender, EventArgs e)
        {
            HideOrUnhideEntry();
        }

        private void MenuItemEncrypt_Click(object sender, EventArgs e)
        {
            EncryptSession();
        }

        private void MenuItemDecrypt_Click(object sender, EventArgs e)
        {
            DecryptSession();
        }

        /// <summary>
        /// The typed password must equal the one held for this session under ordinary string
        /// equality. SetPasswordDialog is handed the session object so that it can replace the held
        /// password.
        /// </summary>
        private void MenuItemChangeMasterPassphrase_Click(object sender, EventArgs e)
        {
            // Just verify the current master password
            PasswordDialog dlg = new PasswordDialog("Current Master Password");
            DialogResult result = dlg.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                // With the current master password employ the second SetPasswordDialog
                if (dlg.MasterPassword!.Equals(_aesSession!.MasterPassword))
                {
                    SetPasswordDialog dlg2 = new SetPasswordDialog(_aesSession, true);
                    _ = dlg2.ShowDialog(this);
                    dlg2.Dispose();
                }
                else
                {
                    _ = MessageBox.Show(this, "Valid, current master password required to change it.", "Ylva Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void ShowPasswordAsQRCode(StorageEntry entry)
        {
            // The dialog receives the title and password; the QR Code menu items are enabled only
            // when Password is non-empty.
            QRCodeDialog dlg = new QRCodeDialog(entry.Title!, entry.Password!);
            _ = dlg.ShowDialog(this);
        }

        private void MenuItemPasswordAsQRCode_Click(object sender, EventArgs e)
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            ShowPasswordAsQRCode(entry!);
        }

        private void MenuItemContextPasswordAsQRCode_Click(object sender, EventArgs e)
        {
            StorageEntry? entry = GetCurrentSelectedEntry();
            ShowPasswordAsQRCode(entry!);
        }

        /// <summary>
        /// Recomputed every time the File menu opens: Change Master Password is enabled only while
        /// a password is held.
        /// </summary>
        private void MenuFile_Popup(object sender, EventArgs e)
        {
            if (_aesSession != null)
            {
                if (_aesSession.MasterPassword == null)
                {
                    menuItemChangeMasterPassphrase!.Enabled = false;
                }
                else
                {
                    menuItemChangeMasterPassphrase!.Enabled = true;
                }
            }
        }

        private void MenuItemPreferences_Click(object sender, EventArgs e)
        {
            SettingsDialog dlg = new SettingsDialog(_settings!, this);
            _ = dlg.ShowDialog();
            dlg.Dispose();
        }

        private void MenuItemAboutYlva_Click(object sender, EventArgs e)
        {
            AboutDialog dlg = new AboutDialog();
            _ = dlg.ShowDialog(this);
        }

        /// <summary>
        /// Recomputed every time the Security menu opens, overriding whatever state the other
        /// methods left on these three items.
        /// </summary>
        private void MenuSecurity_Popup(object sender, EventArgs e)
        {
            if (_aesSession!.IsEncrypted)
            {
                menuItemChangeMasterPassphrase!.Enabled = false;
                menuItemShowHiddenEntries!.Enabled = false;
                menuItemEncrypt!.Enabled = false;
            }
            else
            {
                menuItemChangeMasterPassphrase!.Enabled = true;
                menuItemShowHiddenEntries!.Enabled = true;
                menuItemEncrypt!.Enabled = true;
            }
        }

        private void MenuItemHomepage_Click(object sender, EventArgs e)
        {
            try
            {
                // Mono opens no web page through the shell on Linux; xdg-open asks the desktop to.
                _ = Environment.OSVersion.Platform == PlatformID.Unix ? Process.Start("xdg-open", "https://www.vault.example") : Process.Start("https://www.vault.example");
            }
            catch
            {
                // No browser? Who cares...
            }
        }

        private void ListViewEntries_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A left double click on the focused row copies its password, using the same route as
            // Copy Password.
            if (e.Button == MouseButtons.Left)
            {
                if (listViewEntries!.FocusedItem!.Bounds.Contains(e.Location))
                {
                    CopyPassword();
                }
            }
        }

        private void MenuItemDuplicateEntry_Click(object sender, EventArgs e)
        {
            DuplicateEntry();
        }

        private void MenuItemContextDuplicate_Click(object sender, EventArgs e)
        {
            DuplicateEntry();
        }

        private void MenuItemExportEntries_Click(object sender, EventArgs e)
        {
            // The filter limits the choice to .ybp files; the file name chosen here is passed
            // unchanged to the storage manager.
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = "Export password entries",
                Filter = "Ylva Backup Files (*.ybp)|*.ybp"
            };
            DialogResult saveAs = dlg.ShowDialog(this);
            if (saveAs == DialogResult.OK)
            {
                DialogResult proceed = MessageBox.Show(this, "Note that the exported entries are not encrypted. Keep the exported file in a safe place.", "Ylva Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                // Cancel on the warning skips the export entirely; the error box appears only when
                // Export itself returns false.
                if (proceed == DialogResult.OK && !_storageManager!.Export(dlg.FileName))
                {
                    _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void MenuItemImportEntries_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Import password entries",
                Filter = "Ylva Backup Files (*.ybp)|*.ybp"
            };

            DialogResult open = dlg.ShowDialog(this);
            if (open == DialogResult.OK)
            {
                // The storage manager performs the replacement; this handler only asks for
                // confirmation and reports LastErrorMessage when the import returns false.
                DialogResult proceed = MessageBox.Show(this, "Really import? You will loose all your current entries.", "Ylva Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (proceed == DialogResult.Yes && !_storageManager!.Import(dlg.FileName))
                {
                    _ = MessageBox.Show(this, _storageManager.LastErrorMessage, "Ylva Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion Private Methods

        #region Private Methods

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler detaches the form from the static system event that the
                // constructor subscribed to.
                SystemEvents.SessionSwitch -= _sessionSwitch;
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, the list view, the search box and the status bar, and connects every
        /// event handler. Each menu item's Index equals its position in the AddRange array of its
        /// parent. AutoScaleMode None set here is replaced by Dpi in the constructor, which runs
        /// afterwards. KeyPreview enables the form-level KeyDown handler, and Name "MainWindow" is
        /// the name EncryptSession keeps open.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            mainMenu1 = new MainMenu(components);
            menuFile = new MenuItem();
            menuItemPreferences = new MenuItem();
            menuItemExit = new MenuItem();
            menuSecurity = new MenuItem();
            menuItemEncrypt = new MenuItem();
            menuItemDecrypt = new MenuItem();
            menuItem4 = new MenuItem();
            menuItemShowHiddenEntries = new MenuItem();
            menuItem9 = new MenuItem();
            menuItemChangeMasterPassphrase = new MenuItem();
            menuEntry = new MenuItem();
            menuItemAddNewEntry = new MenuItem();
            menuItemEditEntry = new MenuItem();
            menuItemDeleteEntry = new MenuItem();
            menuItemDuplicateEntry = new MenuItem();
            menuItem5 = new MenuItem();
            menuItemCopyPassword = new MenuItem();
            menuItemCopyUsername = new MenuItem();
            menuItemCopyUrl = new MenuItem();
            menuItemPasswordAsQRCode = new MenuItem();
            menuItem1 = new MenuItem();
            menuItemAddToFavorites = new MenuItem();
            menuItemRemoveFromFavorites = new MenuItem();
            menuItem8 = new MenuItem();
            menuItemEntryUnhide = new MenuItem();
            menuFavorites = new MenuItem();
            menuHelp = new MenuItem();
            menuItemAboutYlva = new MenuItem();
            menuItemHomepage = new MenuItem();
            statusStrip1 = new StatusStrip();
            statusMessage = new ToolStripStatusLabel();
            panel1 = new Panel();
            panel2 = new Panel();
            listViewEntries = new ListView();
            columnHeaderTitle = new ColumnHeader();
            columnHeaderTimestamp = new ColumnHeader();
            textBoxSearch = new TextBox();
            contextMenuEntries = new ContextMenu();
            menuItemContextEditEntry = new MenuItem();
            menuItemContextDeleteEntry = new MenuItem();
            menuItemContextDuplicate = new MenuItem();
            menuItem7 = new MenuItem();
            menuItemContextCopyPassword = new MenuItem();
            menuItemContextCopyUsername = new MenuItem();
            menuItemContextCopyURL = new MenuItem();
            menuItemContextPasswordAsQRCode = new MenuItem();
            menuItem12 = new MenuItem();
            menuItemContextAddToFavorites = new MenuItem();
            menuItemContextRemoveFromFavorites = new MenuItem();
            menuItem6 = new MenuItem();
            menuItemUnhide = new MenuItem();
            menuItemExportEntries = new MenuItem();
            menuItemImportEntries = new MenuItem();
            menuItem10 = new MenuItem();
            statusStrip1.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // mainMenu1
            // 
            mainMenu1.MenuItems.AddRange(new MenuItem[] { menuFile, menuSecurity, menuEntry, menuFavorites, menuHelp });
            // 
            // menuFile
            // 
            menuFile.Index = 0;
            menuFile.MenuItems.AddRange(new MenuItem[] { menuItemExportEntries, menuItemImportEntries, menuItem10, menuItemPreferences, menuItemExit });
            menuFile.Text = "File";
            menuFile.Popup += new EventHandler(MenuFile_Popup);
            // 
            // menuItemPreferences
            // 
            menuItemPreferences.Index = 3;
            menuItemPreferences.Text = "Preferences...";
            menuItemPreferences.Click += new EventHandler(MenuItemPreferences_Click);
            // 
            // menuItemExit
            // 
            menuItemExit.Index = 4;
            menuItemExit.Shortcut = Shortcut.AltF4;
            menuItemExit.Text = "Exit";
            menuItemExit.Click += new EventHandler(menuItemExit_Click);
            // 
            // menuSecurity
            // 
            menuSecurity.Index = 1;
            menuSecurity.MenuItems.AddRange(new MenuItem[] { menuItemEncrypt, menuItemDecrypt, menuItem4, menuItemShowHiddenEntries, menuItem9, menuItemChangeMasterPassphrase });
            menuSecurity.Text = "Security";
            menuSecurity.Popup += new EventHandler(MenuSecurity_Popup);
            // 
            // menuItemEncrypt
            // 
            menuItemEncrypt.Index = 0;
            menuItemEncrypt.Shortcut = Shortcut.CtrlShiftL;
            menuItemEncrypt.Text = "Encrypt...";
            menuItemEncrypt.Click += new EventHandler(MenuItemEncrypt_Click);
            // 
            // menuItemDecrypt
            // 
            menuItemDecrypt.Index = 1;
            menuItemDecrypt.Shortcut = Shortcut.CtrlShiftD;
            menuItemDecrypt.Text = "Decrypt...";
            menuItemDecrypt.Click += new EventHandler(MenuItemDecrypt_Click);
            // 
            // menuItem4
            // 
            menuItem4.Index = 2;
            menuItem4.Text = "-";
            // 
            // menuItemShowHiddenEntries
            // 
            menuItemShowHiddenEntries.Index = 3;
            menuItemShowHiddenEntries.Shortcut = Shortcut.CtrlH;
            menuItemShowHiddenEntries.Text = "Show Hidden Entries";
            menuItemShowHiddenEntries.Click += new EventHandler(menuItemShowHiddenEntries_Click);
            // 
            // menuItem9
            // 
            menuItem9.Index = 4;
            menuItem9.Text = "-";
            // 
            // menuItemChangeMasterPassphrase
            // 
            menuItemChangeMasterPassphrase.Index = 5;
            menuItemChangeMasterPassphrase.Text = "Change Master Password...";
            menuItemChangeMasterPassphrase.Click += new EventHandler(MenuItemChangeMasterPassphrase_Click);
            // 
            // menuEntry
            // 
            menuEntry.Index = 2;
            menuEntry.MenuItems.AddRange(new MenuItem[] { menuItemAddNewEntry, menuItemEditEntry, menuItemDeleteEntry, menuItemDuplicateEntry, menuItem5, menuItemCopyPassword, menuItemCopyUsername, menuItemCopyUrl, menuItemPasswordAsQRCode, menuItem1, menuItemAddToFavorites, menuItemRemoveFromFavorites, menuItem8, menuItemEntryUnhide });
            menuEntry.Text = "Entry";
            // 
            // menuItemAddNewEntry
            // 
            menuItemAddNewEntry.Index = 0;
            menuItemAddNewEntry.Shortcut = Shortcut.CtrlN;
            menuItemAddNewEntry.Text = "Add New...";
            menuItemAddNewEntry.Click += new EventHandler(menuItemAddNewEntry_Click);
            // 
            // menuItemEditEntry
            // 
            menuItemEditEntry.Index = 1;
            menuItemEditEntry.Shortcut = Shortcut.CtrlE;
            menuItemEditEntry.Text = "Edit...";
            menuItemEditEntry.Click += new EventHandler(menuItemEditEntry_Click);
            // 
            // menuItemDeleteEntry
            // 
            menuItemDeleteEntry.Index = 2;
            menuItemDeleteEntry.Shortcut = Shortcut.Del;
            menuItemDeleteEntry.Text = "Delete";
            menuItemDeleteEntry.Click += new EventHandler(menuItemDeleteEntry_Click);
            // 
            // menuItemDuplicateEntry
            // 
            menuItemDuplicateEntry.Index = 3;
            menuItemDuplicateEntry.Shortcut = Shortcut.None;
            menuItemDuplicateEntry.Text = "Duplicate";
            menuItemDuplicateEntry.Click += new EventHandler(MenuItemDuplicateEntry_Click);
            // 
            // menuItem5
            // 
            menuItem5.Index = 4;
            menuItem5.Text = "-";
            // 
            // menuItemCopyPassword
            // 
            menuItemCopyPassword.Index = 5;
            menuItemCopyPassword.Shortcut = Shortcut.CtrlC;
            menuItemCopyPassword.Text = "Copy Password";
            menuItemCopyPassword.Click += new EventHandler(menuItemCopyPassword_Click);
            // 
            // menuItemCopyUsername
            // 
            menuItemCopyUsername.Index = 6;
            menuItemCopyUsername.Shortcut = Shortcut.CtrlShiftC;
            menuItemCopyUsername.Text = "Copy Username";
            menuItemCopyUsername.Click += new EventHandler(menuItemCopyUsername_Click);
            // 
            // menuItemCopyUrl
            // 
            menuItemCopyUrl.Index = 7;
            menuItemCopyUrl.Shortcut = Shortcut.CtrlU;
            menuItemCopyUrl.Text = "Copy URL";
            menuItemCopyUrl.Click += new EventHandler(menuItemCopyUrl_Click);
            // 
            // menuItemPasswordAsQRCode
            // 
            menuItemPasswordAsQRCode.Index = 8;
            menuItemPasswordAsQRCode.Text = "Password As QR Code...";
            menuItemPasswordAsQRCode.Click += new EventHandler(MenuItemPasswordAsQRCode_Click);
            // 
            // menuItem1
            // 
            menuItem1.Index = 9;
            menuItem1.Text = "-";
            // 
            // menuItemAddToFavorites
            // 
            menuItemAddToFavorites.Index = 10;
            menuItemAddToFavorites.Shortcut = Shortcut.CtrlD;
            menuItemAddToFavorites.Text = "Add To Favorites";
            menuItemAddToFavorites.Click += new EventHandler(menuItemAddToFavorites_Click);
            // 
            // menuItemRemoveFromFavorites
            // 
            menuItemRemoveFromFavorites.Index = 11;
            menuItemRemoveFromFavorites.Shortcut = Shortcut.CtrlShiftD;
            menuItemRemoveFromFavorites.Text = "Remove From Favorites";
            menuItemRemoveFromFavorites.Click += new EventHandler(menuItemRemoveFromFavorites_Click);
            // 
            // menuItem8
            // 
            menuItem8.Index = 12;
            menuItem8.Text = "-";
            // 
            // menuItemEntryUnhide
            // 
            menuItemEntryUnhide.Index = 13;
            menuItemEntryUnhide.Shortcut = Shortcut.CtrlShiftH;
            menuItemEntryUnhide.Text = "Unhide";
            menuItemEntryUnhide.Click += new EventHandler(menuItemEntryUnhide_Click);
            // 
            // menuFavorites
            // 
            menuFavorites.Index = 3;
            menuFavorites.Text = "Favorites";
            // 
            // menuHelp
            // 
            menuHelp.Index = 4;
            menuHelp.MenuItems.AddRange(new MenuItem[] { menuItemAboutYlva, menuItemHomepage });
            menuHelp.Text = "Help";
            // 
            // menuItemAboutYlva
            // 
            menuItemAboutYlva.Index = 0;
            menuItemAboutYlva.Shortcut = Shortcut.F1;
            menuItemAboutYlva.Text = "About Ylva";
            menuItemAboutYlva.Click += new EventHandler(MenuItemAboutYlva_Click);
            // 
            // menuItemHomepage
            // 
            menuItemHomepage.Index = 1;
            menuItemHomepage.Text = "Homepage";
            menuItemHomepage.Click += new EventHandler(MenuItemHomepage_Click);
            // 
            // statusStrip1
            // 
            statusStrip1.Items.AddRange(new ToolStripItem[] { statusMessage });
            statusStrip1.Location = new System.Drawing.Point(0, 479);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(558, 22);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // 
            // statusMessage
            // 
            statusMessage.BackColor = Color.Transparent;
            statusMessage.Name = "statusMessage";
            statusMessage.Size = new System.Drawing.Size(39, 17);
            statusMessage.Text = "Ready";
            // 
            // panel1
            // 
            panel1.Controls.Add(panel2);
            panel1.Controls.Add(textBoxSearch);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Padding = new Padding(3);
            panel1.Size = new System.Drawing.Size(558, 479);
            panel1.TabIndex = 1;
            // 
            // panel2
            // 
            panel2.Controls.Add(listViewEntries);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new System.Drawing.Point(3, 23);
            panel2.Name = "panel2";
            panel2.Padding = new Padding(0, 3, 0, 0);
            panel2.Size = new System.Drawing.Size(552, 453);
            panel2.TabIndex = 1;
            // 
            // listViewEntries
            // 
            listViewEntries.BorderStyle = BorderStyle.None;
            listViewEntries.Columns.AddRange(new ColumnHeader[] { columnHeaderTitle, columnHeaderTimestamp });
            listViewEntries.Dock = DockStyle.Fill;
            listViewEntries.FullRowSelect = true;
            listViewEntries.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listViewEntries.Location = new System.Drawing.Point(0, 3);
            listViewEntries.MultiSelect = false;
            listViewEntries.Name = "listViewEntries";
            listViewEntries.Size = new System.Drawing.Size(552, 450);
            listViewEntries.TabIndex = 0;
            listViewEntries.UseCompatibleStateImageBehavior = false;
            listViewEntries.View = View.Details;
            listViewEntries.SelectedIndexChanged += new EventHandler(listViewEntries_SelectedIndexChanged);
            listViewEntries.MouseClick += new MouseEventHandler(listViewEntries_MouseClick);
            listViewEntries.MouseDoubleClick += new MouseEventHandler(ListViewEntries_MouseDoubleClick);
            // 
            // columnHeaderTitle
            // 
            columnHeaderTitle.Text = "Title";
            columnHeaderTitle.Width = 300;
            // 
            // columnHeaderTimestamp
            // 
            columnHeaderTimestamp.Text = "Date modified";
            columnHeaderTimestamp.Width = 488;
            // 
            // textBoxSearch
            // 
            textBoxSearch.Dock = DockStyle.Top;
            textBoxSearch.Location = new System.Drawing.Point(3, 3);
            textBoxSearch.Name = "textBoxSearch";
            textBoxSearch.Size = new System.Drawing.Size(552, 20);
            textBoxSearch.TabIndex = 1;
            textBoxSearch.WordWrap = false;
            textBoxSearch.TextChanged += new EventHandler(textBoxSearch_TextChanged);
            // 
            // contextMenuEntries
            // 
            contextMenuEntries.MenuItems.AddRange(new MenuItem[] { menuItemContextEditEntry, menuItemContextDeleteEntry, menuItemContextDuplicate, menuItem7, menuItemContextCopyPassword, menuItemContextCopyUsername, menuItemContextCopyURL, menuItemContextPasswordAsQRCode, menuItem12, menuItemContextAddToFavorites, menuItemContextRemoveFromFavorites, menuItem6, menuItemUnhide });
            // 
            // menuItemContextEditEntry
            // 
            menuItemContextEditEntry.Index = 0;
            menuItemContextEditEntry.Shortcut = Shortcut.CtrlE;
            menuItemContextEditEntry.Text = "Edit...";
            menuItemContextEditEntry.Click += new EventHandler(menuItemContextEditEntry_Click);
            // 
            // menuItemContextDeleteEntry
            // 
            menuItemContextDeleteEntry.Index = 1;
            menuItemContextDeleteEntry.Shortcut = Shortcut.Del;
            menuItemContextDeleteEntry.Text = "Delete";
            menuItemContextDeleteEntry.Click += new EventHandler(menuItemContextDeleteEntry_Click);
            // 
            // menuItemContextDuplicate
            // 
            menuItemContextDuplicate.Index = 2;
            menuItemContextDuplicate.Shortcut = Shortcut.None;
            menuItemContextDuplicate.Text = "Duplicate";
            menuItemContextDuplicate.Click += new EventHandler(MenuItemContextDuplicate_Click);
            // 
            // menuItem7
            // 
            menuItem7.Index = 3;
            menuItem7.Text = "-";
            // 
            // menuItemContextCopyPassword
            // 
            menuItemContextCopyPassword.Index = 4;
            menuItemContextCopyPassword.Shortcut = Shortcut.CtrlC;
            menuItemContextCopyPassword.Text = "Copy Password";
            menuItemContextCopyPassword.Click += new EventHandler(menuItemContextCopyPassword_Click);
            // 
            // menuItemContextCopyUsername
            // 
            menuItemContextCopyUsername.Index = 5;
            menuItemContextCopyUsername.Shortcut = Shortcut.CtrlShiftC;
            menuItemContextCopyUsername.Text = "Copy Username";
            menuItemContextCopyUsername.Click += new EventHandler(menuItemContextCopyUsername_Click);
            // 
            // menuItemContextCopyURL
            // 
            menuItemContextCopyURL.Index = 6;
            menuItemContextCopyURL.Shortcut = Shortcut.CtrlU;
            menuItemContextCopyURL.Text = "Copy URL";
            menuItemContextCopyURL.Click += new EventHandler(menuItemContextCopyURL_Click);
            // 
            // menuItemContextPasswordAsQRCode
            // 
            menuItemContextPasswordAsQRCode.Index = 7;
            menuItemContextPasswordAsQRCode.Text = "Password As QR Code...";
            menuItemContextPasswordAsQRCode.Click += new EventHandler(MenuItemContextPasswordAsQRCode_Click);
            // 
            // menuItem12
            // 
            menuItem12.Index = 8;
            menuItem12.Text = "-";
            // 
            // menuItemContextAddToFavorites
            // 
            menuItemContextAddToFavorites.Index = 9;
            menuItemContextAddToFavorites.Shortcut = Shortcut.CtrlD;
            menuItemContextAddToFavorites.Text = "Add To Favorites";
            menuItemContextAddToFavorites.Click += new EventHandler(menuItemContextAddToFavorites_Click);
            // 
            // menuItemContextRemoveFromFavorites
            // 
            menuItemContextRemoveFromFavorites.Index = 10;
            menuItemContextRemoveFromFavorites.Shortcut = Shortcut.CtrlShiftD;
            menuItemContextRemoveFromFavorites.Text = "Remove From Favorites";
            menuItemContextRemoveFromFavorites.Click += new EventHandler(menuItemContextRemoveFromFavorites_Click);
            // 
            // menuItem6
            // 
            menuItem6.Index = 11;
            menuItem6.Text = "-";
            // 
            // menuItemUnhide
            // 
            menuItemUnhide.Index = 12;
            menuItemUnhide.Shortcut = Shortcut.CtrlShiftH;
            menuItemUnhide.Text = "Unhide";
            menuItemUnhide.Click += new EventHandler(menuItemUnhide_Click);
            // 
            // menuItemExportEntries
            // 
            menuItemExportEntries.Index = 0;
            menuItemExportEntries.Text = "Export...";
            menuItemExportEntries.Click += new EventHandler(MenuItemExportEntries_Click);
            // 
            // menuItemImportEntries
            // 
            menuItemImportEntries.Index = 1;
            menuItemImportEntries.Text = "Import...";
            menuItemImportEntries.Click += new EventHandler(MenuItemImportEntries_Click);
            // 
            // menuItem10
            // 
            menuItem10.Index = 2;
            menuItem10.Text = "-";
            // 
            // MainWindow
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(558, 501);
            Controls.Add(panel1);
            Controls.Add(statusStrip1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            Menu = mainMenu1;
            Name = "MainWindow";
            Text = "Ylva";
            FormClosing += new FormClosingEventHandler(MainWindow_FormClosing);
            Shown += new EventHandler(MainWindow_Shown);
            KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            Resize += new EventHandler(MainWindow_Resize);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Private Methods
    }
}
