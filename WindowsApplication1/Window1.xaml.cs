using System;
using System.IO;
using System.Data;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Collections.Generic;
using FxVideoEncoder;

namespace WindowsApplication1
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        #region Variables
       
        #region Static Variables
        /// <summary>
        /// When this is set before the window loads, that file is already in the list when the
        /// window opens.
        /// </summary>
        public static string quickfilepath = "";
 
        /// <summary>
        /// These hold the user's settings as text. An empty string means the encoder's own default
        /// is used, and btnConvertNOW_Click only parses the ones that are not empty.
        /// </summary>
        public static string strVideoFrameRate = "";
        /// <summary>
        /// The expected form is "width*height". For example, "640*480" becomes a size of 640 by
        /// 480.
        /// </summary>
        public static string strFrameSize = "";
        public static string strVideoBitRate = "";
        public static string strAudioBitRate = "";
        public static string strSampleRate = "";
        /// <summary>
        /// When this is true, cancelling deletes the output files that the encoder recorded in
        /// Encoder.OutputPaths.
        /// </summary>
        public static bool DelTargetCancelFile = false;
        /// <summary>
        /// When this is true, DeleteSourceFile deletes every listed source file, whether or not its
        /// row is checked.
        /// </summary>
        public static bool DelSourceFile = false;
        #endregion

        public string productCode = "";
        private int indxfile = 0;
        private bool filStatus = false;
        private bool DeleteOperation = false;
        private MpegInfo minfo = new MpegInfo();
        private readonly object minfoLock = new object();
        /// <summary>
        /// Holds the process ids of encoders that are still running. Progress, cancel and shutdown
        /// all use this list to find live encoders.
        /// </summary>
        List<int> ProcessIds_p = new List<int>();
        /// <summary>
        /// Maps each encoder's process id to its last reported percentage, used to work out the
        /// overall average.
        /// </summary>
        Dictionary<int, int> ProcessProgress_p = new Dictionary<int, int>();
        private bool mediaPlaying = false;
        System.Data.DataTable dt = new System.Data.DataTable();
        #endregion

        #region Constructor
        public Window1()
        {
            InitializeComponent();
            
            #region Code behind event sink for button,window
            this.Loaded += new RoutedEventHandler(Window1_Loaded);            
            this.Unloaded += new RoutedEventHandler(Window1_Unloaded);
            
            btnAddFiles.Click += new RoutedEventHandler(btnAddFiles_Click);
            btnRemove.Click += new RoutedEventHandler(btnRemove_Click);
            btnSettings.Click += new RoutedEventHandler(btnSettings_Click);
            btnConvertNOW.Click += new RoutedEventHandler(btnConvertNOW_Click);
            btnBrowse.Click += new RoutedEventHandler(btnBrowse_Click);
            btnAddFolder.Click += new RoutedEventHandler(btnAddFolder_Click);
            btnAbout.Click += new RoutedEventHandler(btnAbout_Click);
            btnWebsite.Click += new RoutedEventHandler(btnWebsite_Click);
            btnHelp.Click += new RoutedEventHandler(btnHelp_Click);
            mePlayer.MediaOpened += new RoutedEventHandler(mePlayer_MediaOpened);
            
            this.Drop += new System.Windows.DragEventHandler(Window1_Drop);
            this.Closing += new CancelEventHandler(Window1_Closing);
            this.lblPlay.MouseDown += new MouseButtonEventHandler(lblPlay_MouseDown);            

            #endregion

            // Starts muted, so the preview can play without sound.
            mePlayer.IsMuted = true;
            propGrid.LineColor = System.Drawing.Color.FromArgb(255, 241, 239, 226);
            
            CloseHS.MouseLeftButtonDown += new MouseButtonEventHandler(CloseHS_MouseLeftButtonDown);
            MinHS.MouseLeftButtonDown += new MouseButtonEventHandler(MinHS_MouseLeftButtonDown);

            dgFiles.CellContentClick += new DataGridViewCellEventHandler(dgFiles_CellContentClick);
            dgFiles.SelectionChanged += new EventHandler(dgFiles_SelectionChanged);
        }

        void dgFiles_SelectionChanged(object sender, EventArgs e)
        {
            // Previews the row that just became current. Column 1 holds the file path, and an
            // empty path is skipped. While rows are being removed, DeleteOperation is true, which
            // keeps the player and the property grid from reloading mid-removal.
            if (dgFiles.RowCount > 0 && dgFiles.Rows[dgFiles.CurrentRow.Index].Cells[1].Value.ToString() != "")
            {
                if (DeleteOperation == false)
                {
                    this.mePlayer.Source = new Uri(dgFiles.Rows[dgFiles.CurrentRow.Index].Cells[1].Value.ToString());
                    FileInfo f = new FileInfo(dgFiles.Rows[dgFiles.CurrentRow.Index].Cells[1].Value.ToString());
                    long s1 = f.Length;
                    // PropertyBag and pbag_GetValue both read this index later, so it must be set
                    // before the work item is queued.
                    indxfile = dgFiles.CurrentRow.Index;
                    // File details are gathered on a pool thread so the grid stays responsive. The
                    // result is handed back to the UI thread inside PropertyBag.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(PropertyBag));
                }
            }
        }

        void dgFiles_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {            
            // Only the checkbox column reacts, and only on data rows; a header click gives a row
            // index of -1. The grid is read-only, so the check state is toggled here by hand.
            if (e.ColumnIndex == 0 && e.RowIndex > -1)
            {
              // A newly added row stores null in col1, so the cell shows as an empty string. That
              // empty value counts as unchecked, so the first click sets it to true.
              if (dgFiles.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() == "")
                  dgFiles.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = true;
              else
                  dgFiles.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = !Convert.ToBoolean(dgFiles.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            }
        }

        private void AddItemsVideo()
        {            
            cmbOutputFormat.Items.Add("AVI");
            cmbOutputFormat.Items.Add("ASF");
            cmbOutputFormat.Items.Add("DIVX");
            cmbOutputFormat.Items.Add("FLV");
            cmbOutputFormat.Items.Add("MPEG-1");
            cmbOutputFormat.Items.Add("MPEG-2");
            cmbOutputFormat.Items.Add("MPEG-4");
            cmbOutputFormat.Items.Add("VOB");
            cmbOutputFormat.Items.Add("XVID");
            cmbOutputFormat.Items.Add("WMV");
            cmbOutputFormat.Items.Add("MOV");
        }

        private void AddItemsAudio()
        {         
            cmbOutputFormat.Items.Add("MP3");
            cmbOutputFormat.Items.Add("WMA");     
            cmbOutputFormat.Items.Add("WAV");
            cmbOutputFormat.Items.Add("AAC");            
        }

        #region Events

        /// <summary>
        /// Minimizes the window when the MinHS image is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void MinHS_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
      
        /// <summary>
        /// Closes the window when the CloseHS image is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        void CloseHS_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
       
        /// <summary>
        /// Handles the MouseDown event of the imgClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Window1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void LeftButtonDown(object sender, RoutedEventArgs e)
        {
            this.DragMove();
        }        
      
        /// <summary>
        /// Handles the Unloaded event of the Window1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window1_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops any encoder processes still running when the window goes away. A process that
            // has already exited throws, and that error is ignored so the rest are still stopped.
            foreach (int pId in ProcessIds_p)
            {
                try
                {
                    Process p = Process.GetProcessById(pId);
                    p.Kill();
                }
                catch (Exception) { }
            }
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Handles the Closing event of the Window1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window1_Closing(object sender, CancelEventArgs e)
        {
            // Same cleanup as in Unloaded, so closing the window does not leave encoders running
            // in the background.
            foreach (int pId in ProcessIds_p)
            {
                try
                {
                    Process p = Process.GetProcessById(pId);
                    p.Kill();
                }
                catch (Exception) { }
            }
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Handles the MouseDown event of the lblPlay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void lblPlay_MouseDown(object sender, MouseButtonEventArgs e)
        {           
            // Play and Stop are only called once the player is loaded, and the mediaPlaying flag
            // changes only when a call is actually made.
            if (mediaPlaying == false)
            {
                if (mePlayer.IsLoaded)
                {
                    mePlayer.Play(); 
                    mediaPlaying = true;
                }
            }
            else if (mediaPlaying == true) 
            {
                if (mePlayer.IsLoaded)
                {
                    mePlayer.Stop();
                    mediaPlaying = false;
                }
            }            
        }

        /// <summary>
        /// Handles the Drop event of the dgFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void dgFiles_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // "FileNameW" asks for the dropped file paths as full Unicode strings.
            string[] file = (string[])e.Data.GetData("FileNameW", true) ?? new string[0];
            for (int i = 0; i < file.Length; i++)
            {
                if (file[i].IndexOf(".mov") != -1)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = null;
                    dr[1] = file[i];
                    dt.Rows.Add(dr);
                    DeleteOperation = false;
                }
            }
        }

        /// <summary>
        /// Handles the Drop event of the Window1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void Window1_Drop(object sender, System.Windows.DragEventArgs e)
        { 
            string[] file = (string[])e.Data.GetData("FileNameW", true) ?? new string[0];
            for (int i = 0; i < file.Length; i++)
            {

                // The path is made lowercase before the extension test, so the path stored in the
                // list is lowercase too.
                file[i] = file[i].ToLower();
                if (file[i].IndexOf(".mov") != -1)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = null;
                    dr[1] = file[i];
                    dt.Rows.Add(dr);
                    DeleteOperation = false;
                }
            }            
        }
        
        /// <summary>
        /// Handles the Loaded event of the Window1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Window1_Loaded(object sender, EventArgs e)
        {
            AddItemsVideo();
            this.cmbOutputFormat.SelectedIndex = 0;
            btnConvertNOW.Content = "CONVERT NOW";
          
            // These names must match the DataPropertyName values set in ApplyDataGridStyle, or the
            // grid columns will not bind to the table.
            dt.Columns.Add("col1");
            dt.Columns.Add("col2");

           
            if (quickfilepath != "")
            {
                
                DataRow dr = dt.NewRow();
                dr[0] = null;
                dr[1] = quickfilepath;
                dt.Rows.Add(dr);
            }

            // EvalStatus decides both this button's caption and the page that btnHelp_Click opens.
            if (Program.EvalStatus)
            {
                btnHelp.Content = "Help";
            }
            else
            {
                btnHelp.Content = "Purchase";
            }

            this.txtOutputPath.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);                                    
            // The columns are defined first and the data source is set afterwards, so the grid
            // binds to the two columns built in ApplyDataGridStyle.
            ApplyDataGridStyle();
            dgFiles.DataSource = dt.DefaultView;
            
        }

        /// <summary>
        /// Handles the MediaOpened event of the mePlayer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void mePlayer_MediaOpened(object sender, EventArgs e)
        {            
            // Jumps 5 seconds into the clip and pauses, so a still frame from inside the clip is
            // shown instead of the first frame.
            mePlayer.Position = new TimeSpan(0, 0, 0, 5);  //Jump  5 Secs          
            mePlayer.Pause();
        }
        
        #endregion
     
        #region Methods

        /// <summary>
        /// Fills the property grid with the details of the file in the current row.
        /// </summary>
        /// <param name="state">Not used.</param>
        private void PropertyBag(object state)
        {
            PropertyBag pbag;
            ArrayList objs;
          
            pbag = new PropertyBag();
            // Replaces the shared MpegInfo while holding minfoLock. It reads the current row of the
            // grid from this pool thread.
            lock (minfoLock)
            {
                minfo = new MpegInfo(dgFiles.Rows[dgFiles.CurrentRow.Index].Cells[1].Value.ToString());
            }
            //Register the event handlers.
            pbag.GetValue += new PropertySpecEventHandler(this.pbag_GetValue);

            //Create an array of properties for the property bag.
            pbag.Properties.Add(new PropertySpec("Duration", typeof(System.Windows.Controls.Image), "General", "Duration of media."));
            pbag.Properties.Add(new PropertySpec("Start Time", typeof(System.Windows.Controls.Image), "General", "Starting time for media file."));
            pbag.Properties.Add(new PropertySpec("File name", typeof(System.Windows.Controls.Image), "General", "Media file physical name."));

            pbag.Properties.Add(new PropertySpec("Version", typeof(System.Windows.Controls.Image), "Video", ""));
            pbag.Properties.Add(new PropertySpec("Video Size", typeof(System.Windows.Controls.Image), "Video", "Aspect ratio of video."));
            pbag.Properties.Add(new PropertySpec("Bit Rate", typeof(System.Windows.Controls.Image), "Video", "Bit rate of video."));
            pbag.Properties.Add(new PropertySpec("Bit Rate Max", typeof(System.Windows.Controls.Image), "Video", "Maximum bit rate of video."));

            pbag.Properties.Add(new PropertySpec("Has Audio", typeof(System.Windows.Controls.Image), "Has Audio", "Has Audio."));

            objs = new ArrayList();
            objs.Add(pbag);
            
            // propGrid is a Windows Forms control, so it has to be updated on the UI thread.
            // Invoke waits until the update is done.
            Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
               propGrid.SelectedObjects = objs.ToArray();
               return null; 
            }), null);            
        }

        /// <summary>
        /// Handles the SetValue event of the pbag control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertySpecEventArgs"/> instance containing the event data.</param>
        private void pbag_SetValue(object sender, PropertySpecEventArgs e)
        {
        }
        
        /// <summary>
        /// Handles the GetValue event of the pbag control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertySpecEventArgs"/> instance containing the event data.</param>
        private void pbag_GetValue(object sender, PropertySpecEventArgs e)
        {
            try
            {
                // The property grid calls this for each property it shows. Errors, such as no
                // media being open yet, are caught so the grid shows a blank value for that
                // property.
                if (dt.Rows.Count >= 0)
                {
                    switch (e.Property.Name)
                    {
                        case "Duration": e.Value = (int)mePlayer.NaturalDuration.TimeSpan.TotalSeconds;
                            break;
                        case "Start Time": e.Value = "00:00:00";
                            break;
                        case "File name": e.Value = dt.Rows[indxfile][1].ToString();
                            break;
                        case "Video Size": e.Value = mePlayer.NaturalVideoWidth + " x " + mePlayer.NaturalVideoHeight;
                            break;
                        case "Has Audio": e.Value = mePlayer.HasAudio;
                            break;
                    }

                }

            }
            catch (Exception) { }         
        }

        /// <summary>
        /// Handles the Click event of the btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog objFBD = new FolderBrowserDialog();
            if (objFBD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtOutputPath.Text = objFBD.SelectedPath;
            }
        }

        /// <summary>
        /// Handles the Click event of the btnAddFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            
            OpenFileDialog objOFD = new OpenFileDialog();
            objOFD.Filter = "All Media Files (*.mov)|*.mov";         
            if (objOFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (objOFD.FileName.ToLower().IndexOf(".mov") != -1)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = null;
                    dr[1] = objOFD.FileName;
                    dt.Rows.Add(dr);
                    DeleteOperation = false;
                }
            }            
        }

        /// <summary>
        /// Handles the Click event of the btnRemove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (dgFiles.RowCount > 0)
            {
                // After RemoveAt, the rows below move up by one, so i is stepped back to check the
                // row that just moved into this slot. This depends on grid rows and table rows
                // having the same order, since the grid shows dt.DefaultView without sorting.
                for (int i = 0; i < dgFiles.RowCount; i++)
                {
                    if (dgFiles.Rows[i].Cells[0].Value.ToString() != "")
                    {
                        if (Convert.ToBoolean(dgFiles.Rows[i].Cells[0].Value.ToString()))
                        {
                            DeleteOperation = true;                            
                            dt.Rows.RemoveAt(i);
                            i--;
                        }
                    } 
                }
                
                // Drops the file details of the removed selection. If the list is now empty, the
                // player source is cleared so no removed clip stays loaded.
                lock (minfoLock)
                {
                    minfo = new MpegInfo();
                }
                if (dgFiles.RowCount > 0)
                    DeleteOperation = false;
                else
                    mePlayer.Source = null;
            }            
        }

        /// <summary>
        /// Handles the Click event of the btnSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            if (cmbOutputFormat.SelectedIndex > -1)
            {
                string fileCategory = "Video";
                frmSettings objFrmSettings = new frmSettings(fileCategory, cmbOutputFormat.Text);
                objFrmSettings.ShowDialog();
            }
        }

        /// <summary>
        /// Handles the Click event of the mnuAddFile control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void mnuAddFile_Click(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Handles the Click event of the btnAddFolder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnAddFolder_Click(object sender, EventArgs e)
        {           
            FolderBrowserDialog objFBD = new FolderBrowserDialog();
            if (objFBD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DirectoryInfo d = new DirectoryInfo(objFBD.SelectedPath);
                FileInfo []fInfo = d.GetFiles();
                for (int i = 0; i < fInfo.Length; i++)
                {
                    if (fInfo[i].Extension.ToLower() == ".mov")
                    {
                        DataRow dr = dt.NewRow();
                        dr[0] = null;
                        dr[1] = fInfo[i].FullName;
                        dt.Rows.Add(dr);
                        DeleteOperation = false;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the data grid style.
        /// </summary>
        private void ApplyDataGridStyle()
        {
            try
            {
                dgFiles.BackgroundColor = System.Drawing.Color.Black;
                dgFiles.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                dgFiles.DefaultCellStyle.BackColor = System.Drawing.Color.Black;
                dgFiles.DefaultCellStyle.ForeColor = System.Drawing.Color.White;
                dgFiles.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
                dgFiles.RowHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
                dgFiles.RowHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Silver;
                dgFiles.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Verdana", 8.0F,
                    System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
                dgFiles.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
                dgFiles.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Silver;
                dgFiles.GridColor = System.Drawing.Color.Black;
                dgFiles.RowsDefaultCellStyle.SelectionBackColor = System.Drawing.Color.Silver;
                dgFiles.RowsDefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
                dgFiles.RowsDefaultCellStyle.Font = new System.Drawing.Font("Verdana", 8.0F,
                    System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
                dgFiles.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
                dgFiles.RowHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.Color.Black;
                dgFiles.RowHeadersDefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;
                dgFiles.AllowUserToAddRows = false;
                dgFiles.AllowUserToDeleteRows = false;
                dgFiles.MultiSelect = true;
                dgFiles.ReadOnly = true;
                dgFiles.RowHeadersVisible = true;
                dgFiles.RowHeadersWidth = 20;
                dgFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                // The column set is rebuilt from scratch: one checkbox column for col1 and one
                // text column for col2.
                dgFiles.Columns.Clear();
                DataGridViewCheckBoxColumn chkBx1 = new DataGridViewCheckBoxColumn();
                chkBx1.HeaderText = "Select";
                chkBx1.DataPropertyName = "col1";
                chkBx1.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                chkBx1.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                dgFiles.Columns.Add(chkBx1);
               
                DataGridViewTextBoxColumn txtBx1 = new DataGridViewTextBoxColumn();
                txtBx1.HeaderText = "File";
                txtBx1.DataPropertyName = "col2";
                txtBx1.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dgFiles.Columns.Add(txtBx1);
            }
            catch(Exception)
            {
                throw;
            }
        }        
        
        /// <summary>
        /// Handles the Click event of the btnConvertNOW control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnConvertNOW_Click(object sender, EventArgs e)
        {
            // The button's text also serves as the state. "CONVERT NOW" starts a conversion, and
            // any other text (CANCEL) cancels the running one.
            if (this.btnConvertNOW.Content == "CONVERT NOW")
            {
                bool blChecked = false;
                // Both a checked row and a selected grid row are needed. With no selection, the
                // warning is shown and nothing is encoded.
                if (dgFiles.RowCount == 0 || dgFiles.SelectedRows.Count == 0)
                {
                    System.Windows.MessageBox.Show("Please Select a file to convert", "SelteRex Video Converter", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {

                    // Clears the list of output files from the previous run, so a cancel deletes
                    // only the outputs of this run.
                    FxVideoEncoder.Encoder.OutputPaths.Clear();
                    EncoderInput input = new EncoderInput();

                    if (strVideoBitRate != "")
                        input.VideoBitRate = int.Parse(strVideoBitRate);
                    if (strFrameSize != "")
                    {
                        int w = 0, h = 0;
                        // Splits the "width*height" setting on '*'. For example, "320*240" gives w
                        // = 320 and h = 240.
                        w = int.Parse(strFrameSize.Split('*')[0]);
                        h = int.Parse(strFrameSize.Split('*')[1]);

                        input.Dimensions = new System.Drawing.Size(w, h);
                    }
                    if (strVideoFrameRate != "")
                        input.FramesPerSecond = int.Parse(strVideoFrameRate);
                    if (strAudioBitRate != "")
                        input.AudioBitRate = int.Parse(strAudioBitRate);
                    // All checked files share one EncoderInput; only InputFilePath changes for
                    // each file.
                    input.WorkFolder = txtOutputPath.Text; // Working folder                    
                    input.OutputContentType = this.cmbOutputFormat.Text.ToLower();

                  
                    if (dgFiles.RowCount > 0)
                    {
                        for (int i = 0; i < dgFiles.RowCount; i++)
                        {
                            if (dgFiles.Rows[i].Cells[0].Value.ToString() != "")
                            {
                                
                                if (Convert.ToBoolean(dgFiles.Rows[i].Cells[0].Value))
                                {
                                    blChecked = true;

                                    input.InputFilePath = dgFiles.Rows[i].Cells[1].Value.ToString(); // Input file
                                    string fName = input.InputFilePath;

                                    // The output name is the input's base name with the chosen
                                    // format as its extension. For example, C:\in\clip.mov with
                                    // avi output in D:\out becomes D:\out\clip.avi.
                                    string newStr = System.IO.Path.Combine(input.WorkFolder, System.IO.Path.GetFileNameWithoutExtension(fName) + "." + input.OutputContentType);
                                    if (System.IO.File.Exists(newStr))
                                    {

                                        MessageBoxResult mb = System.Windows.MessageBox.Show("This File Already exists.Do you want to Overwrite the File.", "SelteRex Video Converter", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                                        // Answering No skips only this file; the remaining checked
                                        // files are still converted.
                                        if (mb == MessageBoxResult.Yes)
                                        {
                                        }
                                        else
                                        {
                                            //If NO then dont overwrite the file...
                                            continue;
                                        }
                                    }
                                    FxVideoEncoder.Encoder encoder = new FxVideoEncoder.Encoder();
                                    encoder.EncoderEvent += new EncoderProgressEventHandler(Encoder_ProgressEvent);
                                    EncoderOutput output = encoder.Encode(input);

                                    try
                                    {
                                        // Each encoder is registered with 0% progress so that it
                                        // counts in the average from the start. A second start
                                        // with the same PID throws on the dictionary add, and the
                                        // message below is shown.
                                        ProcessIds_p.Add(encoder.PID);
                                        ProcessProgress_p.Add(encoder.PID, 0);

                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.MessageBox.Show("Some Problems found with the selected file. Either the file is curroupted or not supported.", "Message");
                                    }
                                }
                            }
                        }
                        // Shown when rows exist but none is checked.
                        if (!blChecked)
                            System.Windows.MessageBox.Show("Please Check a file to convert", "SelteRex Video Converter", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            else
            {                
                // The encoders are killed before the output files are deleted, because the files
                // cannot be removed while a running encoder still has them open.
                KillProcess();
                // New, empty collections are put in place so that late progress events from killed
                // encoders are not counted in the average.
                ProcessIds_p = new List<int>();
                ProcessProgress_p = new Dictionary<int, int>();
                btnConvertNOW.Content = "CONVERT NOW";
                lblOutput.Content = "Select files to convert ";
                if (DelTargetCancelFile)
                {
                    // Delete the Target file CancelFile
                    try
                    {
                        // Deletes each output file this run produced. If any deletion fails, the
                        // loop stops and OutputPaths is not cleared.
                        for (int j = 0; j < FxVideoEncoder.Encoder.OutputPaths.Count; j++)
                        {
                            System.IO.File.Delete(FxVideoEncoder.Encoder.OutputPaths[j].ToString());
                        }
                        FxVideoEncoder.Encoder.OutputPaths.Clear();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }    
        }

        /// <summary>
        /// Kills every tracked encoder process.
        /// </summary>
        private void KillProcess()
        {
            foreach (int pId in ProcessIds_p)
            {
                try
                {
                    // Debug mode is entered so Kill also works on processes that would otherwise
                    // refuse it. The finally block always leaves debug mode again, even if Kill
                    // throws.
                    Process.EnterDebugMode();
                    Process p = Process.GetProcessById(pId);
                    p.Kill();
                    // Waits until the process has actually exited, so callers can rely on its
                    // files being released once this method returns.
                    while (!p.HasExited)
                        Thread.Sleep(0);
                }
                catch { }
                finally { Process.LeaveDebugMode(); }
            }
        }

        private void DeleteSourceFile()
        {
            if (DelSourceFile)
            {
                if (dgFiles.RowCount > 0)
                {
                    

                    // The encoders are stopped first so the source files are no longer in use when
                    // they are deleted.
                    KillProcess();

                    for (int i = 0; i < dgFiles.RowCount; i++)
                    {
                            string path = dgFiles.Rows[i].Cells[1].Value.ToString();
                            if (File.Exists(path))
                            {
                                try
                                {
                                    File.Delete(path);
                                }
                                catch (Exception) { }
                            }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the progress and completion events of each encoder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="FxVideoEncoder.EncoderProgressEventArgs"/> instance containing the event data.</param>
        private void Encoder_ProgressEvent(object sender, FxVideoEncoder.EncoderProgressEventArgs args)
        {
            try
            {
                {
                    Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                    {                        
                        // Records this encoder's latest percentage, then shows the average across
                        // all tracked encoders. For example, encoders at 40 and 80 give an overall
                        // 60%.
                        ProcessProgress_p[args.ProcessId] = Convert.ToInt32(args.PercentComplete);
                        double totalProgress = 0;
                        int numItems = 0;
                        int currentProgress = 0;

                        foreach (int pId in ProcessIds_p)
                        {
                            if (ProcessProgress_p.TryGetValue(pId, out currentProgress))
                            {
                                totalProgress += currentProgress;
                                numItems++;
                            }
                        }
                        // With no tracked encoders, the overall progress is shown as 0 rather than
                        // dividing by zero.
                        if (numItems == 0)
                            totalProgress = 0;
                        else                        
                            totalProgress = totalProgress / numItems;
                        
                        this.progBar.Value = totalProgress;
                        int twoDigitProgress = Convert.ToInt32(totalProgress);
                            // The button shows CANCEL as long as any encoder is still tracked.
                            if (ProcessIds_p.Count > 0)
                            {
                                this.btnConvertNOW.Content = "CANCEL";
                                this.lblOutput.Content = "Information : Converting";
                                this.lblProgBar.Content = "Progress: " + twoDigitProgress + "%";
                            }
                            else
                            {
                                this.btnConvertNOW.Content = "CONVERT NOW";
                                this.lblOutput.Content = "Select files to convert..";
                                this.lblProgBar.Content = "Progress: " + twoDigitProgress + "%";
                            }
                        // An encoder that reports the Completed phase is no longer tracked. When
                        // it also brings the rounded average to 100, the bar and the button are
                        // reset, and the source files are deleted when the setting asks for it.
                        if (args.Phase == EncoderProgressPhase.Completed && ProcessIds_p.Contains(args.ProcessId))
                            ProcessIds_p.Remove(args.ProcessId);
                        if (args.Phase == EncoderProgressPhase.Completed && twoDigitProgress == 100)
                        {
                            this.progBar.Value = 0;
                            this.lblOutput.Content = "Information : Completed";
                            this.btnConvertNOW.Content = "CONVERT NOW";        

                            DeleteSourceFile();
                        }
                        return null;
                    }), null);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(" Some Problems found with the selected file. Either the file is curroupted or not supported.", "Message");
            }
        }  

        /// <summary>
        /// Handles the Click event of the btnAbout control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnAbout_Click(object sender, EventArgs e)
        {
            AboutUs a = new AboutUs();
            a.Show();
        }
        
        /// <summary>
        /// Handles the Click event of the btnWebsite control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnWebsite_Click(object sender, EventArgs e)
        { 
            Process p = new Process();
            p.StartInfo.FileName = "http://www.Selterex.example";
            p.Start(); 
        }

        /// <summary>
        /// Handles the Click event of the btnHelp control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            Process p = new Process();
            // In evaluation mode this opens the contact page. Otherwise it opens the order page,
            // with productCode added to the address.
            if (Program.EvalStatus)
            {
                p.StartInfo.FileName = "http://www.selterex.example/contactus.php";                
            }
            else
            {
                p.StartInfo.FileName = "http://www.selterex.example/order.php?ProductID=" + productCode;
            }
            p.Start();            
        }
        #endregion
        #endregion    
    }
}
