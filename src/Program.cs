/*
 * Hosts ws_encrypt_services as a JSON-over-HTTP service whose replies carry the out parameters as
 * one JSON object. Main opens the host at the first argument or a loopback default, prints the
 * address and then blocks so the process keeps serving. The tests call Open directly and dispose
 * the host it returns. The custom behavior gives each operation an OutParametersFormatter. That
 * formatter names the out values after the reply message's body parts and passes the JSON bytes to
 * the default reply formatter as a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
namespace GeneXus.Programs {
   public class Program
   {
      public static void Main( string[] args )
      {
         string address = (args.Length > 0) ? args[0] : "http://127.0.0.1:8080/rest/ws_encrypt";
         Open( address);
         Console.WriteLine( address);
         // Open returns once the host is listening, so this sleep is what keeps Main, and with it
         // the process, from ending.
         Thread.Sleep( Timeout.Infinite);
      }

      public static IDisposable Open( string address )
      {
         ServiceHost host = new ServiceHost( typeof( ws_encrypt_services), new Uri( address));
         host.AddServiceEndpoint( typeof( ws_encrypt_services), new WebHttpBinding( ), "").Behaviors.Add( new OutParametersWebHttpBehavior( ));
         // A context per call: Mono would keep one instance for all.
         host.Description.Behaviors.Find<ServiceBehaviorAttribute>( ).InstanceContextMode = InstanceContextMode.PerCall;
         host.Open( );
         // Returned as IDisposable so a caller can close the host with using, as the tests do;
         // Main never closes it.
         return host ;
      }

   }

   // Writes the out parameters as the reply's wrapped JSON object, which Mono's WebHttpBehavior leaves out.
   public class OutParametersWebHttpBehavior : WebHttpBehavior
   {
      protected override IDispatchMessageFormatter GetReplyDispatchFormatter( OperationDescription operation , ServiceEndpoint endpoint )
      {
         // The base reply formatter is kept so that the final message is still written by
         // WebHttpBehavior's own code.
         return new OutParametersFormatter( ) { formatter = base.GetReplyDispatchFormatter( operation, endpoint), operation = operation } ;
      }

   }

   public class OutParametersFormatter : IDispatchMessageFormatter
   {
      public IDispatchMessageFormatter formatter ;
      public OperationDescription operation ;
      public void DeserializeRequest( Message message , Object[] parameters )
      {
         formatter.DeserializeRequest( message, parameters);
      }

      public Message SerializeReply( MessageVersion messageVersion , Object[] parameters , Object result )
      {
         Dictionary<string, Object> reply = new Dictionary<string, Object>( );
         // parameters holds the out values in order, and Messages[1] is the reply message whose
         // body parts give their names. One out part named encrypt with value "x" gives
         // {"encrypt":"x"}. The operation's return value, result, is not written.
         for ( int i = 0 ; i < parameters.Length ; i++ )
         {
            reply[operation.Messages[1].Body.Parts[i].Name] = parameters[i];
         }
         // Set before the reply is built so the raw stream is labelled as JSON.
         WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";
         byte[] json = Encoding.UTF8.GetBytes( new JavaScriptSerializer( ).Serialize( reply));
         // A Stream result is written by the web formatter as raw bytes, so the JSON is not
         // serialized a second time.
         return formatter.SerializeReply( messageVersion, parameters, new MemoryStream( json)) ;
      }

   }

}
