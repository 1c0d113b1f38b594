/*
 * Signs a small XML document with the RSA private key of a certificate file under several
 * signature-method URIs, then checks each signature with the certificate's public key. Main
 * resolves the certificate path and password, creating default arguments when none are given. It
 * then creates and clears the RSA implementation types and runs ExecuteTest once per URI.
 * ExecuteTest builds a fresh document and passes it to SignXml, which returns serialized text. It
 * then hands that text to CheckSignature, which re-parses it and verifies it with an RSABase
 * instance obtained from CryptoConfig.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Cryptography.BouncyCastle;

namespace Microsoft.Cryptography.Samples.XmlSignature
{
    class Program
    {
        /// <summary>
        /// The {0} slot receives a new GUID on each run, so every signed document differs; the Id
        /// value is what the reference URI "#NodeToSign" points to.
        /// </summary>
        const string PLAIN_XML = "<?xml version=\"1.0\" encoding=\"utf-16\" ?><root><Test Id = \"NodeToSign\">Hello World {0} </Test></root>";

        /// <summary>
        /// Any exception is printed and rethrown, so a failing algorithm aborts the remaining calls
        /// in Main.
        /// </summary>
        static void ExecuteTest(string certificateName, string password, string algorithmName)
        {
            try
            {
                // Load certificate
                X509Certificate2 myCert = new X509Certificate2(certificateName, password, X509KeyStorageFlags.Exportable);

                // Sign the XML.
                string signedXmlText = SignXml(String.Format(PLAIN_XML, Guid.NewGuid().ToString()), myCert, algorithmName);

                Console.WriteLine("Signature created. SignedXml: {0} ", signedXmlText);

                // Verification works on the serialized string rather than the in-memory document,
                // so it also covers the write-and-reparse round trip.
                bool signatureOk = CheckSignature(signedXmlText, myCert);
                Console.WriteLine("Check: " + signatureOk.ToString());

                if (!signatureOk)
                    Console.WriteLine("!!! INVALID SIGNATURE !!!");

                Console.WriteLine("Done.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the whole document, with the Signature element appended as the last child of the
        /// root element.
        /// </summary>
        static string SignXml(string plainxmlToSign, X509Certificate2 sigCert, string signatureMethod)
        {
            // Create a new XML document.
            XmlDocument doc = new XmlDocument();

            // Load the passed XML text.
            doc.LoadXml(plainxmlToSign);

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(doc);

            // Add the key to the SignedXml document.
            signedXml.SigningKey = sigCert.PrivateKey;

            // The URI is not checked here; it is resolved only when ComputeSignature runs, so an
            // unknown URI fails at that call.
            signedXml.SignedInfo.SignatureMethod = signatureMethod;

            // Create a reference to be signed.
            Reference reference = new Reference();
            // The reference covers only the Test element. The Signature element is appended as its
            // sibling under root, so it stays outside the signed content and needs no
            // enveloped-signature transform.
            reference.Uri = "#NodeToSign";
            
            // Add a canonicalization transformation to the reference.
            XmlDsigC14NTransform env = new XmlDsigC14NTransform();
            // Canonicalization runs on the referenced node before digesting, so formatting
            // differences after reparsing do not change the digest.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            doc.DocumentElement.AppendChild(xmlDigitalSignature);

            // Save signed Xml to String
            StringBuilder sb = new StringBuilder();
            // The writer must be flushed before sb is read, or buffered output could be missing
            // from the returned string.
            XmlTextWriter tw = new XmlTextWriter(new StringWriter(sb));
            doc.WriteTo(tw);
            tw.Flush();
            tw.Close();

            // Save
            return sb.ToString();
        }

        /// <summary>
        /// Only the first element named Signature is loaded; if none exists, nodeList[0] is null
        /// and LoadXml fails.
        /// </summary>
        static bool CheckSignature(string signedXmlText, X509Certificate2 sigCert)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(signedXmlText);

            // Create a new SignedXml object and pass it the XML document class.
            SignedXml signedXml = new SignedXml(doc);

            // Find the "Signature" node and create a new XmlNodeList object.
            XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

            // Load the signature node.
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Check the signature
            object rsa = CryptoConfig.CreateFromName("RSABase");
            // The object comes from whatever CryptoConfig maps to the name "RSABase"; anything
            // else, including null, triggers this exception.
            if (!(rsa is RSABase))
                throw new Exception("The RSA-class configured in machine.config must derive from Microsoft.Cryptography.RSABase!");

            ((RSABase)rsa).ImportParameters(((RSA)sigCert.PublicKey.Key).ExportParameters(false));

            // The RSABase instance holds only the certificate's public parameters, exported with
            // false, which is all verification needs.
            return signedXml.CheckSignature((AsymmetricAlgorithm)rsa);
        }

        static void ShowUsage()
        {
            Console.WriteLine("Wrong syntax. Correct Syntax: 'Microsoft.Cryptography.Samlples.XmlSignature <CERTIFICATEFILENAME> <PASSWORD>'");
            Console.WriteLine();
        }

        static void Main(string[] args)
        {
            try
            {
                // With no arguments, a default file name and password replace args, and the length
                // check below then passes.
                if (args == null || args.Length == 0)
                {
                    ShowUsage();

                    Console.WriteLine("Using default parameters (CertFilename = 'TestUser01.pfx', Password = 'PFX_PASSWORD_PLACEHOLDER')");
                    Console.WriteLine();

                    args = new string[] { "TestUser01.pfx", "PFX_PASSWORD_PLACEHOLDER" };
                }
                if (args.Length != 2)
                {
                    ShowUsage();
                    return;
                }

                // Create and clear the RSA implementations
                RSAManaged rsa = new RSAManaged();
                // These instances are only created and cleared; none of them is passed to the
                // tests below.
                rsa.Clear();

                RSABase rsaBase = rsa;
                rsaBase.Clear();

                RSABouncyCastle rsaBc = new RSABouncyCastle();
                rsaBc.Clear();

                // Do Tests
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-sha1");
                // Each call reloads the certificate and signs a new document with the same key.
                ExecuteTest(args[0], args[1], "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-sha256");
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-sha384");
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-sha512");
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-md5");
                ExecuteTest(args[0], args[1], "http://www.w3.org/2000/09/xmldsig#rsa-ripemd160");

 
                Console.WriteLine("!!! COMPLETED SUCCESSFULLY !!!");
            }
            catch(Exception ex)
            {
                Console.WriteLine("EXCEPTION OCCURED: {0}", ex.ToString());
            }
            finally
            {
                Console.WriteLine();
                Console.WriteLine("Press any key to quit program...");
                // Runs in finally, so the window waits for a key press after both success and
                // failure.
                Console.ReadKey();
            }
        }
    }
}
