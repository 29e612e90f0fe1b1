/*
 * Lets the user pick an update from lists fetched from a licensing web service, download its
 * installer to the desktop and run it. The constructor and the Initialized handler each
 * authenticate a ServiceClient, register a query for the current License and fill the paid
 * (eligible) and unpaid (ineligible) update arrays. The Initialized handler then builds the
 * license and version status text. Clicking install starts an asynchronous download and records it
 * with the service, keeping the returned DownloadKey as the in-progress marker. On completion the
 * service is told the download finished and the installer is launched; when it exits, the file is
 * deleted if the retain box is unchecked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using PDA.LOGic.License;
using PDA.UtilFunctions;
using UpdateDistribution;
using WCFLicense;
using License = PDA.LOGic.License.License;

namespace InstallLOGicUpdate;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// These dependency properties let the XAML bind to the installed version, the selected update
    /// and both update arrays through the CLR wrappers below.
    /// </summary>
    public static readonly DependencyProperty CurrentlyInstalledVersionProperty = DependencyProperty.Register("CurrentlyInstalledVersion", typeof(Version), typeof(MainWindow));

    public static DependencyProperty CurrentlySelectedUpdateProperty =
        DependencyProperty.Register("CurrentlySelectedUpdate", typeof(Update), typeof(MainWindow));

    public static DependencyProperty AvailablePaidUpdatesProperty = DependencyProperty.Register("AvailablePaidUpdates", typeof(Update[]), typeof(MainWindow));

    public static DependencyProperty AvailableUnpaidUpdatesProperty = DependencyProperty.Register("AvailableUnpaidUpdates", typeof(Update[]), typeof(MainWindow));

    /// <summary>
    /// Index passed to GetWindowLong and SetWindowLong to read and write the window style bits.
    /// </summary>
    private const int GWL_STYLE = -16;

    private const int WS_MAXIMIZEBOX = 0x10000;

    /// <summary>
    /// Style bit that the SourceInitialized handler clears, so the window has no minimize button.
    /// </summary>
    private const int WS_MINIMIZEBOX = 0x20000;

    /// <summary>
    /// Passed to Authenticate before the client issues its queries.
    /// </summary>
    private readonly string serviceKey = "YOUR_SERVICE_KEY";

    private LicenseSerializable License;

    /// <summary>
    /// Identifier returned by AddQuery; it is copied onto the selected update's QueryKey before
    /// AddDownload.
    /// </summary>
    private int QueryKey;

    private int UnpaidUpdatesAvailable;

    /// <summary>
    /// Number of eligible updates newer than the installed version. It stays 0 when the installed
    /// version is unknown, which suppresses every "update available" message.
    /// </summary>
    private int PaidUpdatesAvailable;

    /// <summary>
    /// Holds the key from AddDownload until the download completes or fails; this_Closing uses a
    /// non-null value to detect a download in progress.
    /// </summary>
    private int? DownloadKey;

    private ServiceClient WCFServiceClient;

    /// <summary>
    /// Desktop path of the downloaded installer, kept so the completion and exit handlers can run
    /// and delete it.
    /// </summary>
    private string updateFileName;

    public MainWindow()
    {
        // Installed version stored in the application properties under "version". A missing entry
        // leaves it null, and the code below treats null as unknown.
        CurrentlyInstalledVersion = (Version)Application.Current.Properties["version"];

        WCFServiceClient = new ServiceClient("BasicHttpBinding_IService");
        WCFServiceClient.Authenticate(serviceKey);
        License = new License(null);
        // The same License instance is passed to every later service call.
        QueryKey = WCFServiceClient.AddQuery(License);
        CurrentlySelectedUpdate = WCFServiceClient.GetLatestEligibleUpdate(License);
        AvailablePaidUpdates = WCFServiceClient.GetAllEligibleUpdates(License);
        if (CurrentlyInstalledVersion != null)
        {
            // For example, installed version 2.1 with eligible updates 2.0, 2.2 and 2.3 gives a
            // count of 2.
            PaidUpdatesAvailable = AvailablePaidUpdates.Where(x => x.Version > CurrentlyInstalledVersion).Count();
        }

        AvailableUnpaidUpdates = WCFServiceClient.GetAllIneligibleUpdates(License); //unpaid updates - if your licence expires this is how you get eligible yet unpaid updates
        UnpaidUpdatesAvailable = AvailableUnpaidUpdates.Count();

        // InitializeComponent creates the named list controls, so the ItemsSource assignments have
        // to come after it.
        InitializeComponent();
        lstAvailableUpdates.ItemsSource = AvailablePaidUpdates;
        lstUnpaidUpdates.ItemsSource = AvailableUnpaidUpdates;
    }

    /// <summary>
    ///     Gets or sets the currently installed version
    /// </summary>
    public Version CurrentlyInstalledVersion
    {
        get => (Version)GetValue(CurrentlyInstalledVersionProperty);
        set => SetValue(CurrentlyInstalledVersionProperty, value);
    }

    public Update CurrentlySelectedUpdate
    {
        get => (Update)GetValue(CurrentlySelectedUpdateProperty);
        set => SetValue(CurrentlySelectedUpdateProperty, value);
    }

    public Update[] AvailablePaidUpdates
    {
        get => (Update[])GetValue(AvailablePaidUpdatesProperty);
        set => SetValue(AvailablePaidUpdatesProperty, value);
    }

    public Update[] AvailableUnpaidUpdates
    {
        get => (Update[])GetValue(AvailableUnpaidUpdatesProperty);
        set => SetValue(AvailableUnpaidUpdatesProperty, value);
    }
    #region User32.dll

    /// <summary>
    /// Native style accessors, used only by the SourceInitialized handler.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    #endregion

    #region Event Handlers

    /// <summary>
    /// Re-creates the service client and refetches the query key and update lists, then fills the
    /// license and version status text blocks.
    /// </summary>
    private void this_Initialized(object sender, EventArgs e)
    {
        WCFServiceClient = new ServiceClient("BasicHttpBinding_IService");
        WCFServiceClient.Authenticate(serviceKey);
        License = new License(null);
        QueryKey = WCFServiceClient.AddQuery(License);
        CurrentlySelectedUpdate = WCFServiceClient.GetLatestEligibleUpdate(License);
        AvailablePaidUpdates = WCFServiceClient.GetAllEligibleUpdates(License);
        if (CurrentlyInstalledVersion != null)
        {
            PaidUpdatesAvailable = AvailablePaidUpdates.Where(x => x.Version > CurrentlyInstalledVersion).Count();
        }

        AvailableUnpaidUpdates = WCFServiceClient.GetAllIneligibleUpdates(License); //unpaid updates - if your licence expires this is how you get eligible yet unpaid updates
        UnpaidUpdatesAvailable = AvailableUnpaidUpdates.Count();

        lstAvailableUpdates.ItemsSource = AvailablePaidUpdates;
        lstUnpaidUpdates.ItemsSource = AvailableUnpaidUpdates;

        #region License stuff

        textBlockLicenseStatus.Inlines.Add(License.Callsign);
        textBlockLicenseStatus.Inlines.Add("\n");
        // A license that expires today still counts as active, because the comparison is on dates
        // with >=.
        if (License.ExpiresDate >= DateTime.Now.Date)
        {
            textBlockLicenseStatus.Inlines.Add($"Subscription expires on {License.ExpiresDate.ToShortDateString()}");
        }
        else
        {
            textBlockLicenseStatus.Inlines.Add(new Run($"Subscription expired on {License.ExpiresDate.ToShortDateString()}")
                { Foreground = new SolidColorBrush(Colors.Red) });
        }

        // The renew link appears from 30 days before expiry onward, including after expiry; for
        // example, an expiry on the 31st shows it from the 1st.
        if (DateTime.Now.Date >= License.ExpiresDate.AddDays(-30))
        {
            textBlockLicenseStatus.Inlines.Add("\n");
            var link = new Hyperlink(new Run("Click here to renew"))
            {
                NavigateUri = new Uri("http://www.updates.example/LOGicUpdateSubscription")
            };
            link.RequestNavigate += Hyperlink_RequestNavigate;
            textBlockLicenseStatus.Inlines.Add(link);
        }

        #endregion License stuff

        // The unpaid list is shown only when the service returned at least one ineligible update.
        if (UnpaidUpdatesAvailable > 0)
        {
            lstUnpaidUpdates.Visibility = Visibility.Visible;
        }
        else
        {
            lstUnpaidUpdates.Visibility = Visibility.Hidden;
        }

        if (UnpaidUpdatesAvailable > 0)
        {
            // Singular or plural wording depends on whether more than one unpaid update exists.
            tbLicExpiresList.Text =
                $"Your update subscription has expired.  When you renew, {(AvailableUnpaidUpdates.Count() > 1 ? "these updates will be available." : "this update will be available")}";
        }

        tbCurrentlyInstalledVersion.Inlines.Add(new Run("Currently installed version: " + (CurrentlyInstalledVersion == null
                ? "(unknown)"
                : CurrentlyInstalledVersion + ".") + Environment.NewLine)
        {
            FontWeight = FontWeights.Bold
        });
        // The congratulation needs a known version, no newer eligible or unpaid updates, and an
        // installed version equal to the latest eligible update's version.
        if (CurrentlyInstalledVersion != null && PaidUpdatesAvailable == 0 && UnpaidUpdatesAvailable == 0 && CurrentlyInstalledVersion == CurrentlySelectedUpdate.Version)
        {
            tbCurrentlyInstalledVersion.Inlines.Add(new Run("Congratulations.  You have the latest version!")
                { Foreground = new SolidColorBrush(Colors.Green) });
        }

        // When newer eligible updates exist, exactly one of these three messages is shown, chosen
        // by count: 1, 2, or more than 2.
        if (PaidUpdatesAvailable == 1)
        {
            tbCurrentlyInstalledVersion.Inlines.Add(new Run("There is an update available."));
        }

        if (PaidUpdatesAvailable == 2)
        {
            tbCurrentlyInstalledVersion.Inlines.Add(new Run("There is an update available. You have skipped an update.  However, you only need to install the latest. It includes all previous updates."));
        }

        if (PaidUpdatesAvailable > 2)
        {
            tbCurrentlyInstalledVersion.Inlines.Add(new Run("There is an update available. You have skipped some updates.  However, you only need to install the latest. It includes all previous updates."));
        }
    }

    private void this_Loaded(object sender, RoutedEventArgs e)
    {
        // Shows the description HTML of the update chosen in the constructor, or its version
        // number when there is no description.
        browser1.NavigateToString(CurrentlySelectedUpdate.Description ?? CurrentlySelectedUpdate.Version.ToString());
    }

    private void btnInstall_Click(object sender, RoutedEventArgs e)
    {
        using (var client = new WebClient())
        {
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // For example, version 3.2.1 gives LOGicUpdate_3.2.1.exe on the user's desktop.
            filePath = Path.Combine(filePath, $"LOGicUpdate_{CurrentlySelectedUpdate.Version}.exe");

            updateFileName = filePath;
            client.Headers.Add("user-agent", "LOGic Updater");

            // Wire up the event handler for when the download is complete
            client.DownloadProgressChanged += client_DownloadProgressChanged;
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            // DownloadFileAsync returns at once; progress and completion arrive through the two
            // handlers wired above.
            client.DownloadFileAsync(new Uri(CurrentlySelectedUpdate.URL), filePath);
            statusAreaDownload.Text = $"Downloading version {CurrentlySelectedUpdate.Version}...";
            // The button stays disabled until the completion handler re-enables it, so a second
            // download cannot be started from it meanwhile.
            btnInstall.IsEnabled = false;
            CurrentlySelectedUpdate.QueryKey = QueryKey;
            // Registers the download with the service. The returned key marks a download in
            // progress for this_Closing and is reported back on success.
            DownloadKey = WCFServiceClient.AddDownload(License, CurrentlySelectedUpdate);
        }
    }

    private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // The percentage is bytes received over the total bytes; for example, 512 of 2048 bytes
        // gives 25.
        progressBar1.Value = (double)e.BytesReceived / e.TotalBytesToReceive * 100;
    }

    private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        // On failure the key is dropped without telling the service, the install button is
        // re-enabled for a retry, and the chained exception messages are shown.
        if (e.Error != null)
        {
            DownloadKey = null;
            btnInstall.IsEnabled = true;
            statusAreaDownload.Text = e.Error.WalkExceptionMessages();
        }
        else
        {
            CurrentlySelectedUpdate.QueryKey = QueryKey;
            // DownloadKey is still set here, because only this handler clears it after
            // AddDownload.
            WCFServiceClient.UpdateDownloadComplete((int)DownloadKey);
            DownloadKey = null;
            btnInstall.IsEnabled = true;
            statusAreaDownload.Text = $"Download of {CurrentlySelectedUpdate.Version} complete. The update is located at\n{updateFileName}";
            var p = new Process();
            var pi = new ProcessStartInfo(updateFileName);
            // EnableRaisingEvents must be true for the Exited event to be raised.
            p.EnableRaisingEvents = true;
            p.StartInfo = pi;
            p.Exited += InstallerExited;
            p.Start();
        }
    }

    private void InstallerExited(object sender, EventArgs e)
    {
        // Exited is raised off the UI thread, so the status update and the checkbox read are
        // marshalled through the dispatcher.
        Dispatcher.Invoke(new Action(() =>
        {
            statusAreaDownload.Text = "Installer exited";
            // A null IsChecked is not equal to false, so the file is kept in that state.
            if (chkRetainFile.IsChecked == false)
            {
                File.Delete(updateFileName);
            }
        }));
        (sender as Process).Dispose();
    }

    private void lstAvailableUpdates_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Each added paid update becomes the install target and is previewed in the browser.
        foreach (Update item in e.AddedItems)
        {
            CurrentlySelectedUpdate = item;
            browser1.NavigateToString(CurrentlySelectedUpdate.Description ?? CurrentlySelectedUpdate.Version.ToString());
        }

        e.Handled = true;
    }

    private void lstUnpaidUpdates_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Unpaid updates are only previewed; CurrentlySelectedUpdate is left unchanged, so Install
        // still uses the last paid selection.
        foreach (Update item in e.AddedItems)
        {
            browser1.NavigateToString(item.Description ?? item.Version.ToString());
        }

        e.Handled = true;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // Opens the renew URI with the shell's default handler.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        e.Handled = true;
    }

    private void this_Closing(object sender, CancelEventArgs e)
    {
        // The dialog defaults to No, and answering No cancels the close. With no download in
        // progress, the window closes without asking.
        if (DownloadKey != null && MessageBox.Show("A download is in progress. If you close now, your download will not complete.  Are you sure you want to close?", "LOGic Update", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
        {
            e.Cancel = true;
        }
    }

    private void this_Closed(object sender, EventArgs e)
    {
        // Closes the service client created in the constructor and again in the Initialized
        // handler.
        WCFServiceClient.Close();
    }

    private void this_SourceInitialized(object sender, EventArgs e)
    {
        var hwnd = new System.Windows.Interop.WindowInteropHelper((Window)sender).Handle;
        var value = GetWindowLong(hwnd, GWL_STYLE);
        // Clears only the minimize bit from the current style and leaves the other bits as they
        // were.
        SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MINIMIZEBOX);
    }

    #endregion Event Handlers
}
