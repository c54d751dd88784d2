using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace MailBiz.Manager.Util
{
    class UtilManager
    {
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, out string lpBuffer, int dwSize, IntPtr lpArguments);
        public static string AESEncrypt256(string Input, string key)
        {
            string Output = null;

            try
            {
                while (key.Length < 32)
                {
                    key += "D";
                }

                key = key.Substring(0, 32);

                RijndaelManaged aes = new RijndaelManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16];

                var encrypt = aes.CreateEncryptor(aes.Key, aes.IV);

                byte[] xBuff = null;

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                    {
                        byte[] xXml = Encoding.UTF8.GetBytes(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }

                    xBuff = ms.ToArray();
                }

                Output = Convert.ToBase64String(xBuff);

                Console.WriteLine("AES Encrypt : " + Output);
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("AES Encrypt :: Exception " + e.Message);
                throw new AesException(MailBiz.Properties.Resources.RESOURCE_AES_ENCRYPT_ERROR_MESSAGE);
            }

            return Output;
        }

        public static string AESDecrypt256(string Input, string key)
        {
            string Output = null;
            try
            {
                while (key.Length < 32)
                {
                    key += "D";
                }

                key = key.Substring(0, 32);
                RijndaelManaged aes = new RijndaelManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16];
                var decrypt = aes.CreateDecryptor();
                byte[] xBuff = null;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Write))
                    {
                        byte[] xXml = Convert.FromBase64String(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }

                    xBuff = ms.ToArray();
                }

                Output = Encoding.UTF8.GetString(xBuff);
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("AES Decrypt :: Exception " + e.Message);
                throw new AesException(MailBiz.Properties.Resources.RESOURCE_AES_DECRYPT_ERROR_MESSAGE);
            }

            return Output;
        }

        public static string MakeMD5(string input)
        {
            StringBuilder sBuilder = new StringBuilder();

            byte[] data = Encoding.ASCII.GetBytes(input);

            byte[] result = new MD5CryptoServiceProvider().ComputeHash(data);

            for (int i = 0; i < result.Length; i++)
            {
                sBuilder.Append(result[i].ToString("X2"));
            }
            
            return sBuilder.ToString();
        }

        public static string MakeAesPassword(string password, string key)
        {
            return AESEncrypt256(password, key);
        }

        public static string GetCommonDocumentPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), getAppName() + " PC Agent");
        }

        public static void WriteLog(string log)
        {
            bool useWriteLog = false;
#if DEBUG
            useWriteLog = true;
#else
                useWriteLog = true;
#endif
            if (useWriteLog)
            {
                string logPath = UtilManager.GetCommonDocumentPath() + "\\Log";
                string logFullName = logPath + "\\Log_" + DateTime.Today.ToString("yyyyMMdd") + ".log";
                DirectoryInfo di = new DirectoryInfo(logPath);
                FileInfo fi = new FileInfo(logFullName);
                StreamWriter writer = null;
                try
                {
                    if (!di.Exists)
                    {
                        Directory.CreateDirectory(logPath);
                    }

                    if (!fi.Exists)
                    {
                        using (writer = new StreamWriter(logFullName))
                        {
                            writer.WriteLine(String.Format("[{0}] {1}", DateTime.Now, log));
                        }

                    }
                    else
                    {
                        using (writer = File.AppendText(logFullName))
                        {
                            writer.WriteLine(String.Format("[{0}] {1}", DateTime.Now, log));
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
            else
            {
                Console.WriteLine(String.Format("[{0}] {1}", DateTime.Now, log));
            }
        }

        public static string PingHost(string host)
        {
            string result = null;
            Ping pingSender = null;
            try
            {

                pingSender = new Ping();
                PingReply reply = pingSender.Send(host);
                if (reply.Status == IPStatus.Success)
                {
                    result = reply.Address.ToString();
                }
            }catch (PingException)
            {

            }
            finally
            {
                if (pingSender != null)
                {
                    pingSender.Dispose();
                }
            }
            return result;
        }

        public static void SetCheckBoxImage(Image image, bool isCheck, bool isLogin = false)
        {
            string imagePath = (isCheck) ? "ic_checkbox_on.png" : "ic_checkbox_off.png";
            if (isLogin)
            {
                imagePath = (isCheck) ? "login_checkbox_on.png" : "login_checkbox_off.png";
            }
            image.Source = GetBitmapImage(imagePath, "/Images/");
        }

        public static System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string imageName, string basePath = "/Images/")
        {
            string fullName = string.Format("{0}{1}", basePath, imageName);
            Uri uri = new Uri(fullName, UriKind.RelativeOrAbsolute);
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage(uri);
            return bitmapImage;
        }

        public static System.Windows.Media.SolidColorBrush GetSolidColorBrushFromHex(string hex)
        {
            var bc = new System.Windows.Media.BrushConverter();
            var result = bc.ConvertFrom(hex);
            return result as System.Windows.Media.SolidColorBrush;
        }

        public static Brush GetBrushFromImageName(string imageName, double scale = 1)
        {
            var uri = new Uri("Images/" + imageName, UriKind.Relative);
            StreamResourceInfo sri = Application.GetResourceStream(uri);
            BitmapFrame frame = BitmapFrame.Create(sri.Stream);

            var b = new ImageBrush();
            b.ImageSource = frame;

            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleX = scale;
            scaleTransform.ScaleY = scale;
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            b.RelativeTransform = scaleTransform;
            return b;
        }


        public static void SetBooleanRegistry(string processKey, string valueKey, bool valueBoolean)
        {
            RegistryKey reg = UtilManager.GetBaseSoftwareRegistryKey(processKey);
            try
            {
                reg.SetValue(valueKey, (valueBoolean) ? "YES" : "NO");
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("UtilManager :: SetBooleanRegistry :: Exception :: " + e.Message);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        public static bool GetBooleanRegistry(string processKey, string valueKey)
        {
            bool ret = false;
            RegistryKey reg = UtilManager.GetBaseSoftwareRegistryKey(processKey);
            try
            {
                object value = reg.GetValue(valueKey);
                if (value != null)
                {
                    ret = value.ToString().CompareTo("YES") == 0;
                }
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("UtilManager :: GetBooleanRegistry :: Exception :: " + e.Message);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return ret;
        }

        public static void SetStringRegistry(string processKey, string valueKey, string valueString)
        {
            RegistryKey reg = UtilManager.GetBaseSoftwareRegistryKey(processKey);
            try
            {
                reg.SetValue(valueKey, valueString);
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("UtilManager :: SetStringRegistry :: Exception :: " + e.Message);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        public static string GetStringRegistry(string processKey, string valueKey)
        {
            string ret = null;
            RegistryKey reg = UtilManager.GetBaseSoftwareRegistryKey(processKey);
            try
            {
                object value = reg.GetValue(valueKey);
                if (value != null)
                {
                    ret = value.ToString();
                }
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("UtilManager :: GetStringRegistry :: Exception :: " + e.Message);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
            return ret;
        }

        private static RegistryKey GetBaseSoftwareRegistryKey(string processKey, bool isUser = true)
        {
            RegistryKey reg = null;
            try
            {
                RegistryKey parent = (isUser) ? Registry.CurrentUser.OpenSubKey("SOFTWARE", true) :  Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                reg = parent.OpenSubKey(processKey, true);
                if (reg == null)
                {
                    reg = parent.CreateSubKey(processKey);
                }
                parent.Close();
            }
            catch(Exception e)
            {
                UtilManager.WriteLog("UtilManager :: GetBaseSoftwareRegistryKey :: Exception :: " + e.Message);
            }
            return reg;
        }

        public static string GetStringRunOnce(string valueKey)
        {
            string result = null;
            try
            {
                RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
                object o = reg.GetValue(valueKey);
                if (o != null)
                {
                    result = o.ToString();
                }
                reg.Close();
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("UtilManager :: GetStringRunOnce :: Exception :: " + e.Message);
            }

            return result;
        }


        public static bool IsProcessRunning(string processName)
        {
            bool ret = false;
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                ret = true;
            }
            return ret;
        }


        public static IPAddress GetRealIpAddress()
        {
            IPAddress gatewayIpAddress = FindGetGatewayAddress();
            if (gatewayIpAddress == null) return null;

            IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress ip in ips)
            {
                if (IsAddressOfGateway(ip, gatewayIpAddress))
                {
                    WriteLog("UtilManager :: GetRealIpAddress :: address  success :: " + ip.ToString());
                    return ip;
                }
            }

            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    WriteLog("UtilManager :: GetRealIpAddress :: local ip success :: " + ip.ToString());
                    return ip;
                }
            }
            WriteLog("UtilManager :: GetRealIpAddress :: Failed ");
            return null;
        }

        private static bool IsAddressOfGateway(IPAddress address, IPAddress gateway)
        {
            if (address != null && gateway != null)
                return IsAddressOfGateway(address.GetAddressBytes(), gateway.GetAddressBytes());
            return false;
        }

        private static bool IsAddressOfGateway(byte[] address, byte[] gateway)
        {
            if (address != null && gateway != null)
            {
                int i, c, addressLength;
                if ((addressLength = gateway.Length) > 0)
                {
                    if (address.Length == gateway.Length)
                    {
                        i = addressLength - 1;
                        for (c = 0; c < i; c++)
                        {
                            if (address[c] != gateway[c]) break;
                        }
                        return c == i;
                    }
                }
            }
            return false;
        }

        private static IPAddress FindGetGatewayAddress()
        {
            IPAddress ret = null;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties adapterProps = adapter.GetIPProperties();
                foreach (GatewayIPAddressInformation gatewayAddress in adapterProps.GatewayAddresses)
                {
                    if (gatewayAddress.Address.ToString().CompareTo("0.0.0.0") != 0)
                    {
                        WriteLog("UtilManager :: FindGetGatewayAddress :: " + gatewayAddress.Address.ToString());
                        return gatewayAddress.Address;
                    }
                }
            }
            return ret;
        }

        public static string ConvertString(string inputString)
        {
            int byteCount = System.Text.Encoding.UTF8.GetByteCount(inputString);
            if (inputString.Length < byteCount)
            {
                inputString = Full2Half(inputString);
            }
            return inputString;
        }

        private static string Full2Half(string sFull)
        {
            char[] ch = sFull.ToCharArray(0, sFull.Length);
            for (int i=0; i < sFull.Length; i++)
            {
                if(ch[i] > 65280 && ch[i] <= 65374)
                {
                    ch[i] -= (char)65248;
                }else if(ch[i] == 12288)
                {
                    ch[i] = ' ';
                }
            }
            return new string(ch);
        }


        public static string GetErrorMessage(int errcode)
        {
            string msg;
            FormatMessage(0x0100 | 0x1000 | 0x0200, IntPtr.Zero, errcode, 0x400, out msg, 260, IntPtr.Zero);
            return msg;
        }

        public static string getAppName()
        {
            return "M@ILBiZ 2";
        }
    }
}
