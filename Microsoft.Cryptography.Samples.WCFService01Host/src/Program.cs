/*
 * Runs SayHelloWorldService in a WCF host until a key is pressed, then shuts it down.
 */
namespace Microsoft.Cryptography.Samples.WCFService01Host {
  using System;
  using Microsoft.Cryptography.Samples.WCF;
  using System.ServiceModel;

  class Program  {
    
    static void Main(string[] args)  {
      // Kept outside the try so shutdown still runs after a failed Open; null if construction
      // threw.
      ServiceHost myHost = null;
      try {
           myHost = new ServiceHost(typeof(SayHelloWorldService));
           myHost.Faulted += new EventHandler(host_Faulted);
           myHost.Open(); 
      }
      catch (Exception ex) {
                Console.WriteLine(ex);
      }
      Console.WriteLine();
      Console.WriteLine("Press any key to quit program...");
      Console.ReadKey();
      if (myHost != null) {
        // A faulted host cannot be closed gracefully, so it is aborted.
        if (myHost.State == CommunicationState.Faulted)
          myHost.Abort();
        else
          myHost.Close();
      }
    }
    static void host_Faulted(object sender, System.EventArgs e) {
      Console.WriteLine("Fehler aufgetreten. Sender: {0}, EventArgs: {1}", sender, e);
    }    
  }
}
