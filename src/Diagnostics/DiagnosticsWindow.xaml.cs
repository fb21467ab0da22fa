/*
 * Builds a fixed column of diagnostic rows: section headings, checks of the local server, local
 * discovery and external access, and a closing information block, with one grid row per view. When
 * the window loads, the rows are sized without animation. The checks then run one after another on
 * a thread-pool thread and stop at the first one that returns false. Each check reads the shared
 * Status and Settings of GlobalParent.Instance.ServerProxy or makes an HTTP request, and reports
 * through the view's Set methods. Selecting a row calls back into RelayoutAfterViewSelection,
 * which deselects the other rows and animates the row heights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ServeToMe.Resources;
using ServeToMe.Server.Proxy;
using ServeToMe.Server.Data;
using ServeToMe.Utility;
using ServeToMe.Properties;

namespace ServeToMe.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsWindow.xaml
    /// </summary>
    public partial class DiagnosticsWindow : Window
    {
        /// <summary>
        /// Views in display order and run order; the view at index i sits in grid row i.
        /// </summary>
        List<DiagnosticView> diagnosticViews;

        public DiagnosticsWindow()
        {
            InitializeComponent();

            diagnosticViews = new List<DiagnosticView>();
            // Views built without a block act as section headings between groups of checks.
            diagnosticViews.Add(new DiagnosticView(STMDiagnosticsWindowController.Server_tests));
            diagnosticViews.Add(ServerRunningDiagnostic());
            diagnosticViews.Add(ServerRespondingDiagnostic());
            diagnosticViews.Add(new DiagnosticView(STMDiagnosticsWindowController.Automatic_local_discovery));
            diagnosticViews.Add(BonjourCreationDiagnostic());
            diagnosticViews.Add(new DiagnosticView(STMDiagnosticsWindowController.External_access_tests));
            diagnosticViews.Add(UpnpFoundDiagnostic());
            diagnosticViews.Add(PortMappingDiagnostic());
            diagnosticViews.Add(VerificationResultDiagnostic());
            // Closing information block 140 pixels high; it has no block and cannot be selected.
            diagnosticViews.Add(new DiagnosticView(STMDiagnosticsWindowController.This_diagnosis_won_t_typically_detect_____If_the_M, 140));

            // Rows defined in the XAML are cleared, so there is exactly one row per view and the
            // indexes line up.
            this.content.RowDefinitions.Clear();
            int i = 0;
            foreach (DiagnosticView view in diagnosticViews)
            {
                // New rows start at the default star height until Window_Loaded gives them pixel
                // heights.
                this.content.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(view, i);
                this.content.Children.Add(view);
                i++;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The initial sizes are applied without animation, before any check has run.
            LayoutDiagnosticViews(false);
            // The checks run on a thread-pool thread because they block on service queries and
            // HTTP requests with timeouts of up to 30 seconds; each view posts its own UI updates.
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                delegate(object state)
                {
                    // Warnings return true and the run continues; after the first false result,
                    // the remaining checks are never run.
                    foreach (DiagnosticView view in diagnosticViews)
                    {
                        // run block and abort if it returns false (error result)
                        if (!view.RunBlock()) return;
                    }
                }));
            
        }

        /// <summary>
        /// Sets each row to its view's DesiredHeight and the content grid to the sum of those
        /// heights, animating over 0.25 seconds unless animate is false. With nothing selected the
        /// sum is 3 × 48 + 6 × 42 + 140 = 536 pixels; selecting one check adds 165 - 42 = 123,
        /// giving 659.
        /// </summary>
        void LayoutDiagnosticViews(bool animate = true)
        {
            // resize the rows to match target heights
            int i = 0;
            double allDesiredHeight = 0;
            foreach (DiagnosticView view in diagnosticViews)
            {
                double viewDesiredHeight = view.DesiredHeight;

                allDesiredHeight += viewDesiredHeight;

                // Each row animates from its current pixel height to its target height.
                if (animate) content.RowDefinitions[i].BeginAnimation(RowDefinition.HeightProperty, new GridLengthAnimation()
                {
                    From = new GridLength(content.RowDefinitions[i].Height.Value, GridUnitType.Pixel),
                    To = new GridLength(viewDesiredHeight, GridUnitType.Pixel),
                    Duration = TimeSpan.FromSeconds(0.25)
                });
                else content.RowDefinitions[i].Height = new GridLength(viewDesiredHeight);
                i++;
            }

            // resize content height to match
            if (animate) content.BeginAnimation(Window.HeightProperty,
                new System.Windows.Media.Animation.DoubleAnimation(content.Height, allDesiredHeight, TimeSpan.FromSeconds(0.25)));
            else content.Height = allDesiredHeight;
        }

        /// <summary>
        /// Called by a view after it has toggled its own selection. Every other view is deselected,
        /// so at most one row is expanded, and clicking the expanded row collapses all of them.
        /// </summary>
        public void RelayoutAfterViewSelection(DiagnosticView selectedView)
        {
            foreach (DiagnosticView view in diagnosticViews)
            {
                if (view != selectedView) view.IsSelected = false;
            }

            LayoutDiagnosticViews(true);
        }

        /// <summary>
        /// Fails when the service is not running, cannot be queried, or the incoming directory has
        /// not been created; only the first failure found is reported.
        /// </summary>
        private DiagnosticView ServerRunningDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Is_the_servetome_server_installed_and_running_,
                Properties.Resources.STMSupportURLServerTestsRunning,
                delegate(DiagnosticView view)
                {
                    string foundFailure = null;
                    try
                    {
                        // The service name comes from Defaults; the using block disposes the
                        // controller after its status is read.
                        using (ServiceController ctl = new ServiceController(Defaults.ServiceName()))
                        {
                            if (ctl.Status != ServiceControllerStatus.Running) foundFailure = STMServerProxyNotRunning.Not_running;
                        }
                    }
                    catch (Exception)
                    {
                        // Any error while opening or querying the service, such as there being no
                        // service with that name, is reported as not installed.
                        foundFailure = STMDiagnosticsWindowController.Server_is_not_installed_;
                    }

                    // The directory is checked only after the service has been found running.
                    if (foundFailure == null && !ServerProxy.IncomingDirectoryCreated())
                    {
                        foundFailure = STMDiagnosticsWindowController.Required_server_directories_not_created_;
                    }

                    if (foundFailure != null)
                    {
                        view.SetFailureWithMessage(foundFailure);
                        return;
                    }

                    view.SetSuccessWithMessage(STMServerProxyConnected.Running);
                });
        }

        /// <summary>
        /// Passes when the local server answers at its root path with a status below 400 and a body
        /// containing "ServeToMe".
        /// </summary>
        private DiagnosticView ServerRespondingDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Is_the_server_responding_to_connections_,
                                        Properties.Resources.STMSupportURLServerTestsResponding,
                delegate(DiagnosticView view)
                {
                    // The local server is probed at its root path. A 10-second response and
                    // read/write timeout limits how long a silent server can stall the chain.
                    var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(GlobalParent.Instance.ServerProxy.UrlForConnectionWithPath(""));
                    request.Timeout = 10 * 1000;
                    request.ReadWriteTimeout = 10 * 1000;

                    // These stay null unless set, so the checks below can tell which step failed.
                    string response = null;
                    Exception responseError = null;
                    System.Net.HttpWebResponse httpResponse = null;

                    try
                    {
                        httpResponse = request.GetResponse() as System.Net.HttpWebResponse;
                        using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                        {
                            response = streamReader.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Closes a response whose body could not be read.
                        if (httpResponse != null) httpResponse.Close();
                        responseError = ex;
                    }

                    // For example, a 200 reply whose body lacks "ServeToMe" fails and shows that
                    // body, and a timeout fails with the exception's message.
                    if (httpResponse == null || Convert.ToInt32(httpResponse.StatusCode) >= 400
                        || responseError != null || response == null || !response.Contains("ServeToMe"))
                    {
                        if (responseError != null) view.SetFailureWithMessage(responseError.Message);
                        else if (response != null) view.SetFailureWithMessage(response);
                        else view.SetFailureWithMessage("");
                    }
                    else
                    {
                        // An empty interface name passes. A named interface is reported as a warning,
                        // so the run goes on.
                        string bindAdapter = GlobalParent.Instance.ServerProxy.Settings.ServerAdapterInterfaceName;
                        if (!bindAdapter.Equals(""))
                        {
                            // if adapater binding configured to something specific, warn but do not fail
                            // since not binding to 0.0.0.0 can still be intentional...
                            string configuredBoundBindAdapterFormat = STMDiagnosticsWindowController.The_server_is_running_on_network_interface_____as_;
                            // The localized template takes the interface name, and the server's
                            // reply follows after a blank line.
                            string configuredBoundBindAdapter = String.Format(configuredBoundBindAdapterFormat, bindAdapter);
                            view.SetWarningWithMessage(configuredBoundBindAdapter + "\r\n\r\n" + response);
                        }
                        else
                        {
                            // The server's reply text becomes the row's message.
                            view.SetSuccessWithMessage(response);
                        }
                    }
                });
        }

        /// <summary>
        /// Reads the Bonjour result the server last reported; the check fails when there is no
        /// result or its error code is not 0.
        /// </summary>
        private DiagnosticView BonjourCreationDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Did_the_Bonjour_service_creation_succeed_,
                                        Properties.Resources.STMSupportURLServerTestsBonjour,
                delegate(DiagnosticView view)
                {
                    var bonjourResult = GlobalParent.Instance.ServerProxy.Status.BonjourResult;
                    Int64 bonjourErrorCode = PlistValue<Int64>.OrDefault(bonjourResult, Status.bonjour_errorcode_key());
                    if (bonjourResult == null || bonjourErrorCode != 0)
                    {
                        // A failure shows the whole result dictionary when there is one, and
                        // otherwise the localized not-created text.
                        view.SetFailureWithMessage(bonjourResult != null ? PlistHelpers.ToString(bonjourResult, 0)
                                                                            : STMDiagnosticsWindowController.Bonjour_service_not_created_);
                        return;
                    }

                    view.SetSuccessWithMessage(PlistHelpers.ToString(bonjourResult, 0));
                });
        }

        private DiagnosticView UpnpFoundDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Could_a_UPnP_IGD_or_NAT_PMP_service_be_found_,
                                        Properties.Resources.STMSupportURLServerTestsUPnP,
                delegate(DiagnosticView view)
                {
                    // Status and Settings are read when the block runs, not when the window is
                    // built.
                    Status status = GlobalParent.Instance.ServerProxy.Status;
                    var portMappingResult = status.PortmappingResult;
                    var addrsByAdapter = status.IPv4AddressesByAdapterName;
                    var ipv6AddrsByAdapter = status.IPv6AddressesByAdapterName;

                    bool exteriorIPAddrFound = false;
                    if (addrsByAdapter != null)
                    {
                        foreach (var kv in addrsByAdapter)
                        {
                            // Only the first address listed for each adapter is tested.
                            if (ServeToMe.UserSystem.NetworkInterface.IsExternalAddress((string)((List<object>)kv.Value)[0]))
                            {
                                exteriorIPAddrFound = true;
                                break;
                            }
                        }
                    }

                    // IPv6 addresses are scanned only when no IPv4 address was external.
                    if (!exteriorIPAddrFound && ipv6AddrsByAdapter != null)
                    {
                        foreach (var kv in ipv6AddrsByAdapter)
                        {
                            if (ServeToMe.UserSystem.NetworkInterface.IsExternalAddress((string)((List<object>)kv.Value)[0]))
                            {
                                exteriorIPAddrFound = true;
                                break;
                            }
                        }
                    }

                    // The message is the full result dictionary, or the localized failure text
                    // when there is no result.
                    var msg = portMappingResult == null ? STMDiagnosticsWindowController.Portmapping_failed_
                                                                : PlistHelpers.ToString(portMappingResult, 0);

                    // A missing error code counts as a failed mapping, as does any code other than
                    // 0; the stored code must be a boxed long for this cast.
                    if (portMappingResult == null || !portMappingResult.ContainsKey(Status.portmapping_errorcode_key())
                        || (long)portMappingResult[Status.portmapping_errorcode_key()] != 0)
                    {
                        // A failed mapping is only a warning, so the run continues, when an
                        // external address was found or UPnP is turned off in the settings. For
                        // example, error 1 with an external IPv4 address gives a warning, while
                        // the same error on a private network with UPnP on gives a failure and
                        // stops the run.
                        if (exteriorIPAddrFound || !GlobalParent.Instance.ServerProxy.Settings.use_upnp)
                        {
                            view.SetWarningWithMessage(msg);
                        }
                        else
                        {
                            view.SetFailureWithMessage(msg);
                        }
                    }
                    else
                    {
                        view.SetSuccessWithMessage(msg);
                    }
                });
        }

        /// <summary>
        /// Runs the same mapping test as the previous check, then also checks the ports and
        /// lifetime of a successful mapping.
        /// </summary>
        private DiagnosticView PortMappingDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Did_the_port_mapping_succeed_,
                                        Properties.Resources.STMSupportURLServerTestsPortMapping,
                delegate(DiagnosticView view)
                {
                    Status status = GlobalParent.Instance.ServerProxy.Status;
                    var portMappingResult = status.PortmappingResult;
                    var addrsByAdapter = status.IPv4AddressesByAdapterName;
                    var ipv6AddrsByAdapter = status.IPv6AddressesByAdapterName;

                    bool exteriorIPAddrFound = false;
                    if (addrsByAdapter != null)
                    {
                        foreach (var kv in addrsByAdapter)
                        {
                            if (ServeToMe.UserSystem.NetworkInterface.IsExternalAddress((string)((List<object>)kv.Value)[0]))
                            {
                                exteriorIPAddrFound = true;
                                break;
                            }
                        }
                    }

                    if (!exteriorIPAddrFound && ipv6AddrsByAdapter != null)
                    {
                        foreach (var kv in ipv6AddrsByAdapter)
                        {
                            if (ServeToMe.UserSystem.NetworkInterface.IsExternalAddress((string)((List<object>)kv.Value)[0]))
                            {
                                exteriorIPAddrFound = true;
                                break;
                            }
                        }
                    }

                    var msg = portMappingResult == null ? STMDiagnosticsWindowController.Portmapping_failed_
                                                                : PlistHelpers.ToString(portMappingResult, 0);

                    if (portMappingResult == null || !portMappingResult.ContainsKey(Status.portmapping_errorcode_key())
                        || (long)portMappingResult[Status.portmapping_errorcode_key()] != 0)
                    {
                        if (exteriorIPAddrFound || !GlobalParent.Instance.ServerProxy.Settings.use_upnp)
                        {
                            view.SetWarningWithMessage(msg);
                        }
                        else
                        {
                            view.SetFailureWithMessage(msg);
                        }

                        // Returning here keeps the port and lifetime checks from reading a failed
                        // result.
                        return;
                    }

                    string internalPort = PlistValue<string>.OrDefault(portMappingResult, Status.portmapping_internalport_key());
                    string externalPort = PlistValue<string>.OrDefault(portMappingResult, Status.portmapping_externalport_key());
                    Int64 ttl = PlistValue<Int64>.OrDefault(portMappingResult, Status.portmapping_ttl_key());
                    // Mapping to a different external port, such as internal "8080" and external
                    // "8081", or a lifetime of 0, is reported as a warning; the ports are compared
                    // as strings.
                    if (internalPort != externalPort || ttl == 0)
                    {
                        view.SetWarningWithMessage(msg);
                    }
                    else
                    {
                        view.SetSuccessWithMessage(msg);
                    }
                });
        }

        /// <summary>
        /// Asks the external verification service to connect back on the mapped port, then compares
        /// the address that service saw with the mapping's external address.
        /// </summary>
        private DiagnosticView VerificationResultDiagnostic()
        {
            return new DiagnosticView(STMDiagnosticsWindowController.Can_external_clients_connect_,
                                        Properties.Resources.STMSupportURLServerTestsExternal,
                delegate(DiagnosticView view)
                {
                    // A port from the mapping result is used first.
                    var portMappingResult = GlobalParent.Instance.ServerProxy.Status.PortmappingResult;
                    var externalPort = PlistValue<string>.OrDefault(portMappingResult, Status.portmapping_externalport_key());
                    if (externalPort == null)
                    {
                        // fall back to internal server port
                        externalPort = GlobalParent.Instance.ServerProxy.Settings.ServerPort.ToString();
                    }
                    
                    // use max. 30 sec to wait for external connection to be established
                    var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Properties.Resources.STMSupportURLExternalVerification
                                                                    + String.Format("?port={0}", externalPort));
                    // The port goes into the query string, so port 8080 gives "?port=8080".
                    request.Timeout = 30 * 1000;
                    request.ReadWriteTimeout = 30 * 1000;

                    string response = null;
                    Exception responseError = null;
                    System.Net.HttpWebResponse httpResponse = null;
                    string clientAddress = null;

                    string portmapExternalAddress = PlistValue<string>.OrDefault(portMappingResult, Status.portmapping_externaladdress_key());
                    // A missing mapped address becomes empty, so a reply with no Client-Address
                    // header still differs from it and gives a warning.
                    if (portmapExternalAddress == null) portmapExternalAddress = "";

                    try
                    {
                        httpResponse = request.GetResponse() as System.Net.HttpWebResponse;
                        // The client address reported by the verification service is taken from a
                        // response header before the body is read.
                        clientAddress = httpResponse.Headers["Client-Address"];
                        using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                        {
                            response = streamReader.ReadToEnd();
                        }
                    }
                    catch(Exception ex)
                    {
                        if (httpResponse != null) httpResponse.Close();
                        responseError = ex;
                    }

                    // Results are tested in order: request error, empty body (reported as a
                    // timeout), body without "ServeToMe", and then an address mismatch, shown as
                    // "client != mapped".
                    if (responseError != null) view.SetFailureWithMessage(responseError.Message);
                    else if (response == null || response == "") view.SetFailureWithMessage(STMDiagnosticsWindowController.Timeout__computer_can_t_be_reached_);
                    else if (!response.Contains("ServeToMe")) view.SetFailureWithMessage(response);
                    else if (clientAddress != portmapExternalAddress) view.SetWarningWithMessage(String.Format("{0} != {1}", clientAddress, portmapExternalAddress));
                    else view.SetSuccessWithMessage(response);
                });
        }
    }
}
