/*
 * Checks the service against the database named by the Default connection string. Each test first
 * rebuilds the PCParametro table from PCParametro.sql with its own rows. It then either calls
 * executeUdp directly or posts JSON to a host opened on a free local port. Results are checked by
 * decrypting with the same MD5-keyed AES-ECB scheme and the key the test expects to be chosen.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GeneXus.Application;
using GeneXus.Data;
using Xunit;
namespace GeneXus.Programs {
   public class ws_encrypt_tests
   {
      /// <summary>
      /// Each call opens and closes its own context. Values are added as parameters in the order
      /// given, to fill the ? placeholders by position.
      /// </summary>
      static void Sql( string sql , params Object[] values )
      {
         IGxContext context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         DbCommand cmd = context.GetDataStore( "Default").Connection.CreateCommand( );
         cmd.CommandText = sql;
         foreach ( Object value in values )
         {
            DbParameter p = cmd.CreateParameter( );
            p.Value = value;
            cmd.Parameters.Add( p);
         }
         cmd.ExecuteNonQuery( );
         context.CloseConnections( );
      }

      static void Rows( params string[] rows )
      {
         Sql( "DROP TABLE IF EXISTS PCParametro");
         Sql( File.ReadAllText( "PCParametro.sql"));
         foreach ( string row in rows )
         {
            // Each row is four comma-separated fields, all bound as strings, so a field cannot
            // itself hold a comma.
            Sql( "INSERT INTO PCParametro VALUES (?, ?, ?, ?)", row.Split( ','));
         }
      }

      static string Decrypt( string base64 , string key )
      {
         using ( Aes aes = Aes.Create( ) )
         {
            aes.Key = MD5.Create( ).ComputeHash( Encoding.UTF8.GetBytes( key));
            aes.Mode = CipherMode.ECB;
            byte[] data = Convert.FromBase64String( base64);
            return Encoding.UTF8.GetString( aes.CreateDecryptor( ).TransformFinalBlock( data, 0, data.Length)) ;
         }
      }

      // Mono's WCF leaves on the thread that opens a host a TransactionScope that fails SQLite.
      static string Post( )
      {
         // LongRunning gives the host a thread of its own, so whatever Open leaves on that thread
         // never reaches the test thread's later database calls.
         return Task.Factory.StartNew( () => {
            // Port 0 makes the OS pick a free port. The listener is stopped so the host can bind
            // that port itself.
            TcpListener free = new TcpListener( IPAddress.Loopback, 0);
            free.Start( );
            string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/rest/ws_encrypt";
            free.Stop( );
            using ( Program.Open( address) )
            {
               WebClient client = new WebClient( );
               client.Headers[HttpRequestHeader.ContentType] = "application/json";
               // UploadString throws WebException when the reply status is not a success, which
               // the 500 test relies on.
               return client.UploadString( address + "/", "{\"text\":\"hello\"}") ;
            }
         }, TaskCreationOptions.LongRunning).GetAwaiter( ).GetResult( ) ;
      }

      [Fact]
      public void executeUdp_encrypts_with_the_last_ENCRIPTAR_KEY_row( )
      {
         // Two rows match both ENCRIPTAR and KEY, and k3 is expected rather than k1. Rows 5 and 7
         // each differ in one field and must not be used. The é checks that UTF-8 text survives
         // the round trip.
         Rows( "3,ENCRIPTAR,KEY,k3", "1,ENCRIPTAR,KEY,k1", "5,OTRO,KEY,k5", "7,ENCRIPTAR,OTRO,k7");
         Assert.Equal( "héllo", Decrypt( new ws_encrypt( ).executeUdp( "héllo"), "k3"));
      }

      [Fact]
      public void executeUdp_without_a_key_row_uses_the_fallback_key( )
      {
         Rows( );
         Assert.Equal( "a", Decrypt( new ws_encrypt( ).executeUdp( "a"), "<ENCRYPTION_KEY>"));
      }

      [Fact]
      public void post_replies_the_encrypted_text( )
      {
         Rows( "1,ENCRIPTAR,KEY,k1");
         // The anchors require the reply to be exactly one JSON object holding only the encrypt
         // field, as OutParametersFormatter writes it.
         Match reply = Regex.Match( Post( ), "^{\"encrypt\":\"([^\"]+)\"}$");
         Assert.Equal( "hello", Decrypt( reply.Groups[1].Value, "k1"));
      }

      [Fact]
      public void post_answers_500_when_the_table_is_missing( )
      {
         Sql( "DROP TABLE IF EXISTS PCParametro");
         // With the table gone the service call fails, and the 500 status it answers with reaches
         // the test as a WebException.
         WebException e = Assert.Throws<WebException>( () => Post( ));
         Assert.Equal( HttpStatusCode.InternalServerError, ((HttpWebResponse)e.Response).StatusCode);
      }

   }

}
