using SolviRel.Infrastructure;

using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SolviRel
{
    public class MainWindowViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Logger named after this class, found through reflection on the current method's
        /// declaring type.
        /// </summary>
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Chosen once in the constructor together with port; both are reused in the displayed
        /// address, the QR content, the forwarding commands, the HTTP report and the exit cleanup.
        /// </summary>
        private string ipAddress;
        private int port;
        /// <summary>
        /// Passed by reference to ExternalHelper.StartExternalCommand in the connect, focus-check
        /// and cancel-logging steps.
        /// </summary>
        private Process adbConnectProcess;
        /// <summary>
        /// Replaced by each RunCommands attempt that gets past the network step; CancelCommand
        /// cancels whichever one was stored last.
        /// </summary>
        private CancellationTokenSource connectCommandCancelTokenSource;

        public ICommand BindingSimulatorCommand { get; private set; }
        public ICommand RecheckCommand { get; private set; }
        public ICommand ConnectCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        private BitmapImage qrImage;
        public BitmapImage QRImage
        {
            get
            {
                return qrImage;
            }
            set
            {
                qrImage = value;
                this.NotifyPropertyChanged(p => p.QRImage);
            }
        }

        /// <summary>
        /// Default text shown before any check; later steps overwrite it with the latest failure
        /// text.
        /// </summary>
        private string errorMessage = "您还没有启动模拟器，请先启动模拟器并开启如徕游戏。";
        public string ErrorMessage 
        { 
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                this.NotifyPropertyChanged(p => p.ErrorMessage);
            }
        }

        private string wifiSSid = "获取中......";
        public string WifiSSid
        {
            get
            {
                return wifiSSid;
            }
            set
            {
                wifiSSid = value;
                this.NotifyPropertyChanged(p => p.WifiSSid);
            }
        }

        private string ipAndPort = "获取中......";
        public string IpAndPort
        {
            get
            {
                return ipAndPort;
            }
            set
            {
                ipAndPort = value;
                this.NotifyPropertyChanged(p => p.IpAndPort);
            }
        }

        private bool simulatorIsRunning;
        public bool SimulatorIsRunning
        {
            get
            {
                return simulatorIsRunning;
            }
            set
            {
                simulatorIsRunning = value;
                this.NotifyPropertyChanged(p => p.SimulatorIsRunning);
            }
        }


        /// <summary>
        /// True while the adb/netsh sequence in RunCommands is in progress; the failure branches, a
        /// successful run and CancelCommand set it back to false.
        /// </summary>
        private bool externalCommandIsRunning;
        public bool ExternalCommandIsRunning
        {
            get
            {
                return externalCommandIsRunning;
            }
            set
            {
                externalCommandIsRunning = value;
                this.NotifyPropertyChanged(p => p.ExternalCommandIsRunning);
            }
        }

        private bool isConnected;
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                isConnected = value;
                // Only a change to true builds a new QR image; setting false leaves the last image
                // in place.
                if (isConnected)
                {
                    // The QR content embeds the local IP and the port chosen in the constructor.
                    QRImage = QRCodeHelper.GetQRImage(string.Format("http://qr.example?c={0}:{1}", ipAddress, port));
                    // Freezing makes the bitmap immutable so threads other than the creating one
                    // can read it.
                    if (QRImage.CanFreeze)
                    {
                        QRImage.Freeze();
                    }
                }
                this.NotifyPropertyChanged(p => p.IsConnected);
            }
        }

        public MainWindowViewModel()
        {
            // Subscribing here ties the port-proxy cleanup in OnApplicationExit to the lifetime of
            // the application.
            System.Windows.Application.Current.Exit += OnApplicationExit;

            ipAddress = NetworkHelper.GetLocalIPAddress();
            // The free-port search starts at 38453, the same base the exit handler loops from.
            port = NetworkHelper.FindNextAvailableTCPPort(38453);
            ExternalCommandIsRunning = false;

            // Only the presence of at least one process named nox is checked, not whether it
            // responds.
            if (System.Diagnostics.Process.GetProcessesByName("nox").Length > 0)
            {
                SimulatorIsRunning = true;
            }
            else
            {
                SimulatorIsRunning = false;
            }

            // Reruns the process check and, if it passes, the whole connection sequence; otherwise
            // it records and shows a not-detected message but leaves SimulatorIsRunning unchanged.
            RecheckCommand = new DelegateCommand<object>(x =>
            {
                if (System.Diagnostics.Process.GetProcessesByName("nox").Length > 0)
                {
                    SimulatorIsRunning = true;
                    RunCommands();
                }
                else
                {
                    ErrorMessage = "未检测到模拟器。";
                    MessageWindow.Show(ErrorMessage);
                }
            });

            // Differs from RecheckCommand only in the failure branch, which clears
            // SimulatorIsRunning and shows a message without changing ErrorMessage.
            ConnectCommand = new DelegateCommand<object>(x =>
            {
                if (System.Diagnostics.Process.GetProcessesByName("nox").Length > 0)
                {
                    SimulatorIsRunning = true;
                    RunCommands();
                }
                else
                {
                    SimulatorIsRunning = false;
                    MessageWindow.Show("模拟器已停止运行。");
                }
            });

            CancelCommand = new DelegateCommand<object>(x =>
            {
                // Null until the first RunCommands attempt gets past the network step.
                if (connectCommandCancelTokenSource != null)
                {
                    // Cancelling before the queued task starts keeps it from running; once it has
                    // started, only the check before the forwarding steps sees the token.
                    connectCommandCancelTokenSource.Cancel();
                }

                ExternalCommandIsRunning = false;

                // Runs on the UI thread through the current synchronization context, logging the
                // adb forward list and the netsh port-proxy table for diagnosis.
                Task.Factory.StartNew(_ =>
                {
                    ExternalHelper.StartExternalCommand(".\\adb.exe", "forward --list", ref adbConnectProcess, r =>
                    {
                        log.Info("adb forward list:" + r);
                    });

                    ExternalHelper.StartExternalCommand("netsh", "interface portproxy show all", ref adbConnectProcess, r =>
                    {
                        log.Info("netsh interface portproxy show all:" + r);
                    });
                }, TaskScheduler.FromCurrentSynchronizationContext(), CancellationToken.None);
            });
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // Cleanup runs only when a connection was made in this session.
            if (IsConnected)
            {
                // Deletes each port from the 38453 base up to the current port, so port 38455
                // gives deletes for 38453, 38454 and 38455; the result callback does nothing with
                // the output.
                for (var k = 38453; k <= port; k++)
                {
                    ExternalHelper.StartExternalCommand("netsh", string.Format("interface portproxy delete v4tov4 listenaddress={0} listenport={1}", ipAddress, k) , result =>
                    {

                    });
                }
            }
        }

        /// <summary>
        /// Works in two phases: a synchronous Wi-Fi and address read that stops with a message on
        /// any exception, then a UI-thread task that runs the adb and netsh steps in order.
        /// </summary>
        private void RunCommands()
        {
            try
            {
                var wlan = new NativeWifi.WlanClient();
                // With several interfaces each pass overwrites WifiSSid, so the last interface's
                // SSID is shown.
                foreach (NativeWifi.WlanClient.WlanInterface wlanIface in wlan.Interfaces)
                {
                    var ssid = wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                    // Only the first SSIDLength bytes of the buffer are decoded; ASCII decoding
                    // turns bytes above 127 into '?'.
                    WifiSSid = Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
                }

                IpAndPort = string.Format("{0}:{1}", ipAddress, port);
            }
            catch (Exception ex)
            {
                // Any exception from the Wi-Fi query lands here and is shown as no network; no
                // task starts and the token source is not replaced.
                ErrorMessage = "未连接网络，请连接网络后重试。";
                MessageWindow.Show(ErrorMessage);
                return;
            }

            // A fresh source for each attempt, so CancelCommand targets the latest attempt.
            connectCommandCancelTokenSource = new CancellationTokenSource();
            var cancelToken = connectCommandCancelTokenSource.Token;

            // Scheduled on the captured UI context, so property setters and MessageWindow.Show run
            // on the UI thread; a token cancelled before start keeps the task from running.
            Task.Factory.StartNew(_ =>
            {
                // Set by the failure branches so the forwarding and reporting steps are skipped.
                var breakTask = false;
                ExternalCommandIsRunning = true;

                //1.启动adb连接命令，并检测返回
                var connectedResult = string.Empty;
                // The command's output reaches connectedResult through the callback; an empty
                // result is handled like a failed connect.
                ExternalHelper.StartExternalCommand(".\\adb.exe", "connect 127.0.0.1:62001", ref adbConnectProcess, fr =>
                {
                    connectedResult = fr;
                });

                if (!string.IsNullOrEmpty(connectedResult))
                {
                    // A successful connect is recognised only by this exact substring in the adb
                    // output.
                    if (connectedResult.Contains("connected to 127.0.0.1:62001"))
                    {
                        //2.启动adb检查指定包名游戏进程是否存在，并检测返回
                        ExternalHelper.StartExternalCommand(".\\adb.exe", "shell \"dumpsys activity | grep  Focuse\"", ref adbConnectProcess, (sr) =>
                        {
                            // An offline device, or output without the expected package name, ends
                            // the attempt with a message; the return only leaves the callback, and
                            // breakTask stops the later steps.
                            if (sr.Contains("device offline"))
                            {
                                ErrorMessage = "设备启动中，请稍候再试。";
                                MessageWindow.Show(ErrorMessage);
                                ExternalCommandIsRunning = false;
                                breakTask = true;
                                return;
                            }
                            else if (!sr.Contains("com.dralerix.ruulaitv"))
                            {
                                ErrorMessage = "未启动如徕游戏电视中心，请稍候再试。";
                                MessageWindow.Show(ErrorMessage);
                                ExternalCommandIsRunning = false;
                                breakTask = true;
                                return;
                            }
                        });
                    }
                    else
                    {
                        // Output without the connected text, such as an error reply, ends the
                        // attempt here.
                        ErrorMessage = "未能成功连接至模拟器，请稍候再试。";
                        MessageWindow.Show(ErrorMessage);
                        ExternalCommandIsRunning = false;
                        breakTask = true;
                        // Returning leaves the task body, so the forwarding and reporting are
                        // skipped.
                        return;
                    }
                }
                else
                {
                    // No output at all from the connect command is handled like a refused
                    // connection.
                    ErrorMessage = "未能成功连接至模拟器，请稍候再试。";
                    MessageWindow.Show(ErrorMessage);
                    ExternalCommandIsRunning = false;
                    breakTask = true;
                    return;
                }

                // Forwarding and reporting happen only when the emulator is connected, the game
                // package is in focus and the attempt was not cancelled meanwhile.
                if (!breakTask && !cancelToken.IsCancellationRequested)
                {
                    //3.启动adb命令设置端口转发
                    ExternalHelper.StartExternalCommand(".\\adb.exe", string.Format("forward tcp:{0} tcp:8453", port), null);

                    //4.启动netsh命令设置端口转发
                    ExternalHelper.StartExternalCommand("netsh", string.Format("interface portproxy add v4tov4 listenaddress={0} listenport={1} connectaddress=127.0.0.1 connectport={1}", ipAddress, port), null);

                    //5.发送当前连接地址到服务器
                    var webRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://debug-tv.example/api/ipconnect?connection={0}:{1}", ipAddress, port));
                    // The report is sent without waiting for it, so its outcome has no effect on
                    // IsConnected.
                    webRequest.BeginGetResponse(new AsyncCallback(RespCallback), webRequest);
                    // Set right after sending, which builds the QR image and enables the exit
                    // cleanup.
                    IsConnected = true;

                    ExternalCommandIsRunning = false;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext(), cancelToken);
        }

        /// <summary>
        /// Completion handler for the address report; a WebException is swallowed after its error
        /// response, if any, is closed.
        /// </summary>
        private void RespCallback(IAsyncResult asyncResult)
        {
            // Ends the request and closes the response, so the connection is released.
            try
            {
                ((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult).Close();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
            }
        }
    }
}
