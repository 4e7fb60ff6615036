/*
 * Holds the license identity and expiry that LicenseGateway checks. The two-argument constructor
 * takes them from the caller with a 30-day expiry, while the parameterless one leaves them empty
 * until Initialize fills them. Initialize reads them from an RSA-encrypted JSON license file,
 * decrypted with a private key embedded as a resource of an executable in the application's base
 * folder. If no license file exists, Initialize returns early, and the object keeps an empty key
 * and mac and an expiry equal to its construction time.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Peltania.Electronics
{
    public class LicenseUser
    {
        DateTime expiredDate;
        string key;
        string mac;

        public DateTime ExpiredDate
        {
            get { return expiredDate; }
            set { expiredDate = value; }
        }

        public string Key
        {
            get { return key; }
        }

        public string Mac
        {
            get { return mac; }
        }

        public LicenseUser(string key, string mac)
        {
            this.key = key;
            this.mac = mac;
            this.expiredDate = DateTime.Now.AddDays(30);
        }

        public LicenseUser()
        {
            this.key = string.Empty;
            this.mac = string.Empty;
            // The expiry equals the construction time, so a user never filled from a file fails
            // the <= expiry test once any time has passed.
            this.expiredDate = DateTime.Now;
        }
        public void Initialize()
        {

            //Read encrypted auth license file.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + System.IO.Path.DirectorySeparatorChar +
                            "Peltania" + System.IO.Path.DirectorySeparatorChar + "EDS" + System.IO.Path.DirectorySeparatorChar + "license";


            string path2 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar +
                           "Peltania" + System.IO.Path.DirectorySeparatorChar + "EDS" + System.IO.Path.DirectorySeparatorChar + "license";


            // Lookup order is the working directory, then machine-wide application data, then the
            // user's roaming application data; the first file that exists wins.
            byte[] encryptedJson = new byte[0];
            //First try to read the file in the current directory.
            if (System.IO.File.Exists("license") == true)
            {
                encryptedJson = System.IO.File.ReadAllBytes("license");
            }
            else if (System.IO.File.Exists(path))
            {
                encryptedJson = System.IO.File.ReadAllBytes(path);
            }
            else if (System.IO.File.Exists(path2))
            {
                encryptedJson = System.IO.File.ReadAllBytes(path2);
            }
            else
            {
                return;
            }

            //get private key inside the EDS
            var eds = Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + @"EDS.exe");
            StreamReader pem = new StreamReader(((Assembly)eds).GetManifestResourceStream("EDS.private.pem"));
            // This cast requires the PEM resource to hold a full key pair; a bare private key
            // object would make it throw.
            AsymmetricCipherKeyPair keyPair = (AsymmetricCipherKeyPair)new PemReader(pem).ReadObject();
            Pkcs1Encoding decryptEngine = new Pkcs1Encoding(new RsaEngine());
            // Passing false selects decryption with PKCS#1 v1.5 padding. The whole file is handed
            // over as one RSA block, so it must fit a single block of this key, and the UTF-8
            // plaintext is parsed as a JSON dictionary.
            decryptEngine.Init(false, keyPair.Private);

            //Decrypt the file to json string.
            //Parse it into object.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(Encoding.UTF8.GetString(decryptEngine.ProcessBlock(encryptedJson, 0, encryptedJson.Length)));

            // Email becomes Key, Baseboard becomes Mac, and Expires becomes the expiry; a missing
            // entry throws KeyNotFoundException. If Expires does not parse, TryParse writes
            // DateTime.MinValue, so the license counts as expired.
            this.key = dict["Email"];
            this.mac = dict["Baseboard"];
            DateTime.TryParse(dict["Expires"], out this.expiredDate);
        }
    }
}
