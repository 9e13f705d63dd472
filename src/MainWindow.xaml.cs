/*
 * Gathers a hardware profile of the local machine through WMI queries and the Environment class,
 * and shows it to the user as a link to open in a browser. Pressing run assembles the profile into
 * a JSON object, signs it with an MD5 checksum and URL-encodes it into a query string, then stores
 * the result in the URL text box. That text box is the state the later handlers share: submit
 * opens its text and copy puts it on the clipboard, so both depend on run having filled it first.
 * Every probe catches its own errors and falls back to "Unknown", so one failing query does not
 * stop the profile from being built.
 */
namespace Chaos.HardwareDetection
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Management;
    using System.Web;
    using System.Security.Cryptography;
    using System.Diagnostics;


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Trims the input, takes its UTF-8 bytes and hashes them with MD5, then renders the
        /// 16-byte digest as 32 lowercase hex characters with no separators; for example, digest
        /// bytes AB 0C become "AB-0C", then "ab0c".
        /// </summary>
        private static string getMD5FromString(string input_str)
        {
            byte[] _input_bytes = Encoding.UTF8.GetBytes(input_str.Trim());
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                byte[] output = md5.ComputeHash(_input_bytes);
                return BitConverter.ToString(output).Replace("-", "").ToLower();
            }
        }

        private static string getHttpEncode(string input_str)
        {
            return HttpUtility.UrlEncode(input_str);
        }


        public MainWindow()
        {
            InitializeComponent();
        }

        private string getHardwareInfos()
        {
            string _os_platform = "x86";
            if (Environment.Is64BitOperatingSystem)
                _os_platform = "x64";
            // Values are inserted exactly as the probes return them. The outer braces are added
            // afterwards because literal braces inside a format string would have to be written as
            // {{ and }}.
            string _info_json = string.Format("\"CPU\":\"{0}\",\"PhysicalMemory\":\"{1}\",\"OS\":\"{2}\",\"Platform\":\"{3}\",\"GPU\":\"{4}\",\"DISK\":\"{5}\",\"ClientIdentify\":\"{6}\",\"Version\":\"{7}\"",
                getCPUInfo(), getMemoryInfo(), getOSInfo(), _os_platform, getGPUInfo(), getDiskInfo(), getClientIdentify(), "V21");
            _info_json = "{" + _info_json + "}";
            return _info_json;
        }


        public string getCPUInfo()
        {
            try
            {
                // Returns the Name of the first processor row only. With no rows, or a null Name
                // that throws and is caught, the method falls through to "Unknown".
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject row in results)
                {
                    return row["Name"].ToString();
                }
            }
            catch
            {
            }
            return "Unknown";
        }

        public string getMemoryInfo()
        {
            try
            {
                long cap = 0;
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject row in results)
                {
                    // Sums Capacity in bytes over every memory module row.
                    cap += long.Parse(row["Capacity"].ToString());
                }
                // Integer division truncates to whole GiB; for example, 6442450944 bytes becomes
                // 6GB, and a total under 1 GiB gives "0GB".
                return (cap / 1024 / 1024 / 1024) + "GB";
            }
            catch
            {
            }
            return "Unknown";
        }

        public string getOSInfo()
        {
            try
            {
                // Maps major and minor version pairs to names. Any pair not listed here, such as
                // 6.4, reaches the final "Unknown".
                if (Environment.OSVersion.Version.Major == 10)
                    return "Windows 10";
                if (Environment.OSVersion.Version.Major == 6)
                {
                    if (Environment.OSVersion.Version.Minor == 3)
                        return "Windows 8.1";
                    if (Environment.OSVersion.Version.Minor == 2)
                        return "Windows 8";
                    if (Environment.OSVersion.Version.Minor == 1)
                        return "Windows 7";
                    if (Environment.OSVersion.Version.Minor == 0)
                        return "Windows Vista";
                }
                else if (Environment.OSVersion.Version.Major == 5)
                {
                    if (Environment.OSVersion.Version.Minor == 2)
                        return "Windows Server 2003";
                    if (Environment.OSVersion.Version.Minor == 1)
                        return "Windows XP";
                    if (Environment.OSVersion.Version.Minor == 0)
                        return "Windows 2000";
                }
            }
            catch
            {
            }
            return "Unknown";
        }

        public string getGPUInfo()
        {
            try
            {
                string gpu = "";
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject row in results)
                {
                    gpu = gpu + row["Caption"].ToString() + ",";
                }
                // Drops the trailing comma. If there are no rows the string is empty, so
                // Remove(-1, 1) throws, and the catch turns that into "Unknown".
                gpu = gpu.Remove(gpu.Length - 1, 1);
                return gpu;
            }
            catch
            {
            }
            return "Unknown";
        }



        public string getDiskInfo()
        {
            try
            {
                string disk = "";
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject row in results)
                {
                    disk = disk + row["Model"].ToString() + ",";
                }
                // Same trailing-comma removal as the GPU probe; with no drives the empty string
                // makes Remove throw, which yields "Unknown".
                disk = disk.Remove(disk.Length - 1, 1);
                return disk;
            }
            catch
            {

            }
            return "Unknown";
        }

        public string getClientIdentify()
        {
            try
            {
                string mac_id = "";
                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection results = search.Get())
                foreach (ManagementObject row in results)
                {
                    // Only adapters with IPEnabled set contribute their MacAddress, joined with
                    // commas. With none, the Remove below throws and the method returns "Unknown".
                    if ((bool)row["IPEnabled"])
                    {
                        mac_id = mac_id + row["MacAddress"].ToString() + ",";
                    }
                }
                mac_id = mac_id.Remove(mac_id.Length - 1, 1);
                return mac_id;
            }
            catch
            {
            }
            return "Unknown";
        }

        

        private void onWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, which this MouseLeftButtonDown
            // handler guarantees.
            this.DragMove();
        }

        private void onMiniMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void onCloseMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void onCopyButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies whatever the URL text box holds, so it is empty until run has filled it.
            System.Windows.Clipboard.SetText(m_web_url_text_box.Text);
            System.Windows.MessageBox.Show("复制成功", "消息", MessageBoxButton.OK, MessageBoxImage.Information );
        }


        private void onRunButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string _info_json = getHardwareInfos();
                // The checksum covers the raw JSON plus a fixed suffix and is computed before URL
                // encoding. A receiver must decode the data parameter and append the same suffix
                // to reproduce the hash.
                string _checksum = getMD5FromString(_info_json + "CHECKSUM_SALT_PLACEHOLDER");
                // Encoding is needed because the JSON contains quotes, braces and commas that
                // would otherwise break the query string.
                string _json_data = getHttpEncode(_info_json);
                string _params = string.Format("checksum={0}&data={1}", _checksum, _json_data);
                var urlStr = "https://survey.example/permanent/index.html?" + _params;
                m_web_url_text_box.Text = urlStr;

                // Reveals the success text and the submit button, and hides run, so submit can
                // only act on a URL that has already been built.
                m_succeed_text.Visibility = System.Windows.Visibility.Visible;
                m_submit_button.Visibility = System.Windows.Visibility.Visible;
                m_run_button.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ee)
            {
                // Shows both the message and the stack trace; nothing in the UI changes on
                // failure.
                System.Windows.MessageBox.Show(ee.Message + "\r\n" + ee.StackTrace, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void onSubmitButtonClick(object sender, RoutedEventArgs e)
        {
            // Shows the URL box, info text and copy button before trying to launch anything, so
            // the user can still copy the link by hand if both launch attempts fail.
            m_web_url_text_box.Visibility = System.Windows.Visibility.Visible;
            m_info_text_block.Visibility = System.Windows.Visibility.Visible;
            m_copy_button.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // Opens the URL through the system's default handler. If that throws, the nested
                // fallback passes the URL as an argument to iexplore, and a second failure is
                // ignored silently.
                System.Diagnostics.Process.Start(m_web_url_text_box.Text);
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start("iexplore", m_web_url_text_box.Text);
                }
                catch
                {

                }
            }
        }
    }
}
