using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using RFG;

namespace WindowsApplication1
{
    /// <summary>
    /// Interaction logic for frmEval.xaml
    /// </summary>

    public partial class frmEval : Window
    {
        public static int AppEvalDaysDiff;
        private string mac;
        private byte[] b;
        private string regkey;
        private string cipherText;
        private string compname;

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr,
            ref int PhyAddrLen);

        private string productCode = string.Empty;
        private string cleanString = string.Empty;
        private bool checkEval = false;
        private int DaysDiff = 0;
        private string passPhrase = "W";
        private string saltValue = "A";
        private string hashAlgorithm = "SHA1";
        private int passwordIterations = 2;
        private string initVector = "61B2C3D4E5F6G7H8";
        private int keySize = 128;

        /// <summary>
        /// Evaluation Form Load and Event Handlers
        /// </summary>

        public frmEval()
        {
            InitializeComponent();
            btnQuit.Click+=new RoutedEventHandler(btnQuit_Click);
            btnNow.Click+=new RoutedEventHandler(btnNow_Click);
            btnLater.Click+=new RoutedEventHandler(btnLater_Click);
            btnPurchase.Click+=new RoutedEventHandler(btnPurchase_Click);
            this.Loaded+=new RoutedEventHandler(frmEval_Loaded);
        }

        //Evaluation form load function, the product code is generated from the mac and the evaluation first and last run dates are recorded.

        private void frmEval_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RegUtil rUtil = new RegUtil();
                GetMacAddress();
                productCode = Encrypt(mac, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                txtName.Text = productCode;
                string strf = "";
                strf = rUtil.ReadFromRegistry(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "FRD", "");
                string strl = "";
                strl = rUtil.ReadFromRegistry(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "LRD", "");
                DateTime thistime = System.DateTime.Now;
                if (strf == "")
                {
                    strf = System.DateTime.Now.ToShortDateString();
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "FRD", thistime.ToShortDateString());
                }
                if (strl == "")
                {
                    strl = System.DateTime.Now.ToShortDateString();
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "LRD", thistime.ToShortDateString());
                }
                checkEval = checkEvalDays(15);

            }
            catch (Exception) { }
        }

        //Later Button click event, eval days are checked

        private void btnLater_Click(object sender, RoutedEventArgs e)
        {
            if (checkEvalDays(15))
            {
                Window1 win = new Window1();
                win.productCode = productCode;
                win.Show();
                this.Close();
            }
            else
            {
                MessageBox.Show("Evaluation Period has expired.", "SelteRex Video Converter", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //Use Now button click event. The registration key is checked for registration

        private void btnNow_Click(object sender, RoutedEventArgs e)
        {
            if (CheckCode())
            {
                Program.EvalStatus=true;
                Window1 win = new Window1();
                win.Show();
                this.Close();
            }
            else
            {
                MessageBox.Show("Invalid Registration Key.", "SelteRex Video Converter", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Supporting User Defined Functions
        /// </summary>

        private bool checkEvalDays(int NoofEvalDays)
        {
            try
            {
                RegUtil rUtil = new RegUtil();
                string strf = "";
                strf = rUtil.ReadFromRegistry(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "FRD", "");
                string strl = "";
                strl = rUtil.ReadFromRegistry(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "LRD", "false");
                DateTime thistime = System.DateTime.Now;
                if (strf == "")
                {
                    strf = System.DateTime.Now.ToShortDateString();
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "FRD", thistime.ToShortDateString());
                }
                if (strl == "")
                {
                    strl = System.DateTime.Now.ToShortDateString();
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "LRD", thistime.ToShortDateString());
                }

                DateTime firstrun;
                firstrun = DateTime.Parse(strf);
                TimeSpan sp = thistime - firstrun;
                DaysDiff = NoofEvalDays - (int)sp.TotalDays;
                AppEvalDaysDiff = DaysDiff;
                DateTime lastrun;
                lastrun = DateTime.Parse(strl);
                if (thistime > lastrun)
                {
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "LRD", thistime.ToShortDateString());
                }
                if (DaysDiff < 0)
                {
                    lblEvalMessage.Content = "Your Trial Period has expired";
                    return false;
                }
                TimeSpan spl = thistime - lastrun;
                int m = (int)spl.TotalDays;
                if (m < 0)
                {
                    lblEvalMessage.Content = " The system clock is not correct.";
                    return false;
                }
                lblEvalMessage.Content = "Total Days remaining for Evaluation Period:" + DaysDiff;
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        //Evaluation or Registration is checked 

        private bool CheckEval()
        {
            try
            {
                RegUtil rUtil = new RegUtil();
                string strget = "";
                strget = rUtil.ReadFromRegistry(RegUtil.REGUTIL_KEYS.HKCU, @"Software\SelteRex\VideoConverter", "Remain", "false");
                if (strget == "false")
                {
                    return false;
                }
                else
                {
                    if (int.Parse(strget) < 16)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        //Registration key is checked

        private bool CheckCode()
        {
            try
            {
                Regex regexcode = new Regex("[A-Z]|[a-z]|[0-9]");
                MatchCollection collection = regexcode.Matches(productCode);
                for (int i = 0; i < collection.Count; i++)
                {
                    cleanString = cleanString + collection[i].Value;
                }
                string key = cleanString.ToUpper();
                key = key.Substring(21, 4) + "-" + key.Substring(5, 4) + "-" + key.Substring(14, 4) + "-" + key.Substring(10, 4);
                if (key == txtKey.Text)
                {
                    RegUtil rUtil = new RegUtil();
                    rUtil.WriteToReg(RegUtil.REGUTIL_KEYS.HKLM, @"Software\SeltaFen", "Remain", productCode);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Btn click event. The window is closed

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Btn click event. Online purchase option is opened

        private void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            string s = "http://www.selterex.example/order.php?ProductID=" + productCode;
            p.StartInfo.FileName = s;
            p.Start();

        }

        //Hardware mac address is retrieved 

        private void GetMacAddress()
        {
            try
            {
                compname = Dns.GetHostName();
                object[] arrObjectsToBind = new object[3];
                arrObjectsToBind[0] = compname;
                IPHostEntry he = null;
                he = Dns.GetHostByName(compname);
                IPAddress[] ips = he.AddressList;
                foreach (IPAddress ip in ips)
                {
                    
                    arrObjectsToBind[1] = ip.ToString();

                    byte[] macAddr = new byte[6];
                    int macAddrLen = macAddr.Length;
                    int ret = SendARP((int)ip.Address, 0, macAddr, ref macAddrLen);
                    mac = BitConverter.ToString(macAddr, 0, 6);
                    arrObjectsToBind[2] = mac;
                }

            }
            catch (Exception)
            {
                MessageBox.Show("Unable to connect with the system :");
            }
        }

        //Plain text is encrypted and returned as a base64 string

        public static string Encrypt(String plainText,
                                    String passPhrase,
                                    String saltValue,
                                    String @hashAlgorithm,
                                    int passwordIterations,
                                    string initVector,
                                    int keySize)
        {
            try
            {
                byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

                // Convert our salt value to a byte array.

                byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

                // Convert our plain text into a byte array.

                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                // First, we must create a password, from which the key will be
                // derived. This password will be generated from the specified
                // passphrase and salt value. The password will be created using
                // the specified hash algorithm. Password creation can be done in
                // several iterations.

                PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).

                byte[] keyBytes = password.GetBytes(keySize / 8);

                // Create uninitialized Rijndael encryption object.

                RijndaelManaged symmetricKey = new RijndaelManaged();

                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.

                symmetricKey.Mode = CipherMode.CBC;

                // Generate encryptor from the existing key bytes and initialization
                // vector. Key size will be defined based on the number of the key
                // bytes.

                ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

                // Define memory stream which will be used to hold encrypted data.

                MemoryStream memoryStream = new MemoryStream();

                // Define cryptographic stream (always use Write mode for encryption).

                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

                // Start encrypting.

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

                // Finish encrypting.

                cryptoStream.FlushFinalBlock();

                // Convert our encrypted data from a memory stream into a byte array.

                byte[] cipherTextBytes = memoryStream.ToArray();

                // Close both streams.

                memoryStream.Close();

                cryptoStream.Close();

                // Convert encrypted data into a base64-encoded string.

                string cipherText = Convert.ToBase64String(cipherTextBytes);

                // Return encrypted string.

                return cipherText;

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
