using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Cryptography.Diagnostics;
using System.Diagnostics;

namespace Microsoft.Cryptography
{
    /// <summary>
    /// Calculator class for RSA encryption and decryption
    /// </summary>
    internal class RsaCalculator
    {
        // Private Members

        // RSA Parameters such as Public/Private keys and Modulus
        private RSAParameters _rsaParams;

        // PUBLIC Members
        // Input and Output strings can be used to hold byte arrays


        // The input byte array as it comes in before processing
        public byte[] _bytesInput;

        // The output byte array as it comes out after processing
        public byte[] _bytesOutput;
       
        // Public Methods

        // Default Constructor
        public RsaCalculator()
        {
        }

        // Overloaded Constructor - pass in RSA Parameters object
        public RsaCalculator(RSAParameters rsaParams)
        {
            AddRsaParamters(rsaParams);
        }



        // Public Properties

        public RSAParameters RsaParams
        {
            get { return _rsaParams; }
            set { _rsaParams = value; }
        }

        // Input bytes
        // Can be held to use repetitively
        public byte[] BytesInput
        {
            get { return _bytesInput; }
        }


        // Output bytes
        public byte[] BytesOutput
        {
            get { return _bytesOutput; }
        }

        /// <summary>
        /// Adding RSA parameters with the format used by .NET framework
        /// </summary>
        /// <param name="rsaParams"></param>
        public void AddRsaParamters(RSAParameters rsaParams)
        {
            _rsaParams = rsaParams;
        }



        /// <summary>
        /// Performs encryption or decrpytion given key type
        /// </summary>
        /// <param name="keytyp"></param>
        /// <param name="dir"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string DoCrypt(KeyType keytyp, RsaDir dir, string msg)
        {

            string result;

            if (keytyp == KeyType.RsaPrivate)
                result = DoCryptPri(dir, msg);
            else
                result = DoCryptPub(dir, msg);

            return result;

        }


        /// <summary>
        /// Private RSA pipeline which uses .NET RSAParamters datatype
        /// Output of the call can be in either format:
        /// 1. Decimal bytes
        /// 2. Hexadecimal bytes
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string DoCryptPri(RsaDir dir, string msg)
        {

            // Setting up data and parameters
            // Input is Hexadecimal bytes
            _bytesInput = ByteTools.FromBinHex(msg);

            //  create private key parts
            FlexInt flexBytesIn = new FlexInt(_bytesInput);
            FlexInt flexMod = new FlexInt(_rsaParams.Modulus);
            FlexInt flexPri = new FlexInt(_rsaParams.D);

            Stopwatch sw1 = new Stopwatch();
            sw1.Start();
            FlexInt flexMsgEncrypt = flexBytesIn.ModPow(flexPri, flexMod);	// encryption/decryption using private key
            sw1.Stop();

            LogProvider.LogMessage(LogProvider.LogPriorities.Debug, 
                LogProvider.LogSources.Test, string.Format("DoCryptPri.ModPow: {0} ms",
                sw1.ElapsedMilliseconds));


            _bytesOutput = flexMsgEncrypt.GetBytes();
            _bytesOutput = SlideForwardFromZeroByte(_bytesOutput);

            // Drop the padding that the public path puts in front: 02 <random pad> 00 <data>
            if (dir == RsaDir.Decrypt && _bytesOutput.Length > 0 && _bytesOutput[0] == 2)
            {
                int sep = Array.IndexOf(_bytesOutput, (byte)0);
                _bytesOutput = ByteTools.CopySection(sep + 1, _bytesOutput.Length - sep - 1, _bytesOutput);
            }


            // Either decimal OR hexadecimal bytes

            string strDec;
            if (dir == RsaDir.Encrypt)
            {
                //Hex
                strDec = ByteTools.ToBinHex(_bytesOutput, "X");
            }
            else
            {
                // Decimal ASCII
                strDec = new ASCIIEncoding().GetString(_bytesOutput);
            }


            return strDec;
        }

        /// <summary>
        /// Public RSA pipeline which uses RSAParameters object
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string DoCryptPub(RsaDir dir, string msg)
        {

            // Setting up data and parameters
            if (dir == RsaDir.Decrypt)
            {
                // Hex bytes input if decryption
                _bytesInput = ByteTools.FromBinHex(msg);
            }
            else
            {
                // ASCII encoding if encryption
                _bytesInput = new ASCIIEncoding().GetBytes(msg);
            }


            //pad the plain text if smaller than 128
            if (dir == RsaDir.Encrypt && _bytesInput.Length < 128)
            {
                _bytesInput = RSApadding(128, _bytesInput);
            }

            //  create public key parts
            FlexInt flexBytesIn = new FlexInt(_bytesInput);
            FlexInt flexMod = new FlexInt(_rsaParams.Modulus);
            FlexInt flexPub = new FlexInt(_rsaParams.Exponent);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            FlexInt flexMsgEncrypt = flexBytesIn.ModPow(flexPub, flexMod);	// encryption/decryption using public key
            sw.Stop();

            LogProvider.LogMessage(LogProvider.LogPriorities.Debug,
                LogProvider.LogSources.Test, string.Format("DoCryptPub.ModPow: {0} ms",
                sw.ElapsedMilliseconds));


            _bytesOutput = flexMsgEncrypt.GetBytes();

            string strDec;
            if (dir == RsaDir.Encrypt)
            {
                //Hex
                strDec = ByteTools.ToBinHex(_bytesOutput, "X");
            }
            else
            {
                // Decimal ASCII
                strDec = new ASCIIEncoding().GetString(_bytesOutput);
            }


            return strDec;
        }

        /// <summary>
        /// Pad with 0s if byte array is smaller than 128bytes
        /// </summary>
        /// <param name="nneed"></param>
        /// <param name="bar"></param>
        /// <returns></returns>
        public byte[] RSApadding(int nneed, byte[] bar)
        {
            // Given a RSA padding length of nneed, add the padding to bar
            // and return new array.
            // The padding must leave at least 11 free bytes.
            // 00 02 <8 or more nonzero random pad bytes> 00 <data>

            int n = nneed - 3 - bar.Length;
            if (n < 8)
                throw (new System.ApplicationException("Data too long for OLAP padding"));

            byte[] pad = new byte[nneed];
            int i = 0;
            pad[i++] = 0; pad[i++] = 2;
            RandomNumberGenerator rand = RandomNumberGenerator.Create();
            byte[] oneByte = new byte[1];
            for (int x = 0; x < n; x++)
            {
                byte bx = 0;
                while (bx <= 6)
                {
                    rand.GetBytes(oneByte);
                    bx = oneByte[0];
                }
                pad[i++] = bx;
            }
            rand.Dispose();
            pad[i++] = 0;
            for (int x = 0; x < bar.Length; x++)
            {
                pad[i++] = bar[x];
            }

            return (pad);
        }


        /// <summary>
        /// Given a byte array, slide it towards the front until the first nonzero
        /// byte is found. We we thus drop off zero bytes at the front.
        /// </summary>
        /// <param name="bar"></param>
        /// <returns></returns>
        public byte[] SlideForwardFromZeroByte(byte[] bar)
        {
            int cnt = 0;
            for (int i = 0; i < bar.Length; i++)
            {
                if (bar[i] == 0)
                    cnt++;
                else
                    break;
            }

            byte[] result = new byte[bar.Length - cnt];
            Array.Copy(bar, cnt, result, 0, result.Length);
            return (result);
        }

        
        // Enums
        #region Enums
        // RSA key type enum
        public enum KeyType
        {
            RsaPublic = 0,
            RsaPrivate = 1
        }
        
        // RSA direction enum
        // Encryption or decryption
        public enum RsaDir 
        { 
            Encrypt=0, 
            Decrypt=1 
        };        
        #endregion
    }
}
