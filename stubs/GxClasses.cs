// Stand-in for the runtime (GeneXus.*), which no registry serves: what src/ws_encrypt.cs calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
namespace GeneXus.Cryptography { }
namespace GeneXus.Reorg { }
namespace GeneXus.Resources { }
namespace GeneXus.Service { }
namespace GeneXus.Data.NTier.ADO { }
namespace GeneXus.Application {
   public interface IGxContext
   {
      short Gx_err { get; set; }
      Dictionary<string, IGxDataStore> DataStores { get; }
      IGxDataStore GetDataStore( string name );
      void SetDefaultTheme( string theme );
      void SetSubmitInitialConfig( IGxContext context );
      void CloseConnections( );
   }

   public class GxContext : IGxContext
   {
      public short Gx_err { get; set; }
      public Dictionary<string, IGxDataStore> DataStores { get; } = new Dictionary<string, IGxDataStore>( );

      public IGxDataStore GetDataStore( string name )
      {
         return DataStores[name];
      }

      // No themes: this program has no web pages.
      public void SetDefaultTheme( string theme )
      {
      }

      public void SetSubmitInitialConfig( IGxContext context )
      {
      }

      public void CloseConnections( )
      {
         foreach ( IGxDataStore ds in DataStores.Values )
         {
            ds.Close( );
         }
      }
   }

}
namespace GeneXus.Data {
   public interface IGxDataStore
   {
      DbConnection Connection { get; }
      void Close( );
   }

   public class GxDataStore : IGxDataStore
   {
      private ConnectionStringSettings settings ;
      private DbConnection connection ;
      public GxDataStore( ConnectionStringSettings settings )
      {
         this.settings = settings;
      }

      public DbConnection Connection
      {
         get {
            if ( connection == null )
            {
               connection = DbProviderFactories.GetFactory( settings.ProviderName).CreateConnection( );
               connection.ConnectionString = settings.ConnectionString;
               connection.Open( );
            }
            return connection;
         }
      }

      public void Close( )
      {
         connection?.Dispose( );
         connection = null;
      }
   }

   public class DataStoreUtil
   {
      public static void LoadDataStores( IGxContext context )
      {
         foreach ( ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings )
         {
            context.DataStores[cs.Name] = new GxDataStore( cs);
         }
      }
   }

}
namespace GeneXus.Data.NTier {
   public enum GxErrorMask
   {
      GX_NOMASK,
      GX_MASKLOOPLOCK
   }

   public enum GxCacheFrequency
   {
      OFF
   }

   public interface IFieldGetter
   {
      string getVarchar( int id );
      string getLongVarchar( int id );
      long getLong( int id );
      bool wasNull( int id );
   }

   public interface IFieldSetter
   {
   }

   public interface ICursor
   {
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors( );
      void getResults( int cursor , IFieldGetter rslt , Object[] buf );
      void setParameters( int cursor , IFieldSetter stmt , Object[] parms );
   }

   public abstract class DataStoreHelperBase
   {
   }

   public class CursorDef
   {
      public string Stmt ;
      /// <summary>
      /// This stub keeps only the statement text and drops every other argument, so error masks,
      /// parameter bindings, block size, caching and update locking have no effect here, while the
      /// GeneXus runtime acts on them when it runs a cursor.
      /// </summary>
      public CursorDef( string name , string stmt , bool hasNestedCursor , GxErrorMask errMask , bool isForUpdate ,
                        IDataStoreHelper parent , Object[] parmBinds , int blockSize , GxCacheFrequency cacheFrequency ,
                        bool hold , bool hasDynamicWhere )
      {
         Stmt = stmt;
      }
   }

   public class Cursor : ICursor
   {
      public CursorDef Def ;
      public Cursor( CursorDef def )
      {
         Def = def;
      }
   }

   public class ForEachCursor : Cursor
   {
      public ForEachCursor( CursorDef def ) : base( def)
      {
      }
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor );
      short getStatus( int cursor );
      void readNext( int cursor );
      void close( int cursor );
   }

   public class DataStoreProvider : IDataStoreProvider, IFieldGetter, IFieldSetter
   {
      private IGxContext context ;
      private IDataStoreHelper helper ;
      private Object[][] buffers ;
      private DbDataReader[] readers ;
      private DbDataReader rslt ;
      public DataStoreProvider( IGxContext context , IDataStoreHelper helper , Object[][] buffers )
      {
         this.context = context;
         this.helper = helper;
         this.buffers = buffers;
         readers = new DbDataReader[buffers.Length];
      }

      public void execute( int cursor )
      {
         // Every cursor runs on the data store named "Default", and no parameters are bound: an
         // empty array goes to setParameters, and IFieldSetter has no members here to write into a
         // command. The GeneXus runtime binds each cursor's parameters before running it.
         DbCommand cmd = context.GetDataStore( "Default").Connection.CreateCommand( );
         cmd.CommandText = ((Cursor)helper.getCursors( )[cursor]).Def.Stmt;
         helper.setParameters( cursor, this, new Object[] {});
         readers[cursor] = cmd.ExecuteReader( );
         readNext( cursor);
      }

      public short getStatus( int cursor )
      {
         return (short)((readers[cursor] == null) ? 101 : 0) ;
      }

      public void readNext( int cursor )
      {
         rslt = readers[cursor];
         if ( rslt.Read( ) )
         {
            helper.getResults( cursor, this, buffers[cursor]);
         }
         else
         {
            close( cursor);
         }
      }

      public void close( int cursor )
      {
         readers[cursor]?.Dispose( );
         readers[cursor] = null;
      }

      public string getVarchar( int id )
      {
         return Convert.ToString( rslt.GetValue( id - 1)) ;
      }

      public string getLongVarchar( int id )
      {
         return getVarchar( id) ;
      }

      public long getLong( int id )
      {
         return wasNull( id) ? 0 : Convert.ToInt64( rslt.GetValue( id - 1)) ;
      }

      public bool wasNull( int id )
      {
         return rslt.IsDBNull( id - 1) ;
      }
   }

}
namespace GeneXus.Procedure {
   public class GXProcedure
   {
      public IGxContext context ;
      public bool IsMain ;
      public virtual void initialize( )
      {
      }

      public virtual void cleanup( )
      {
      }

      // The process goes on, serving other calls and submitted runs.
      protected void exitApplication( )
      {
      }

      public static WaitCallback PropagateCulture( WaitCallback callback )
      {
         CultureInfo culture = Thread.CurrentThread.CurrentCulture;
         return delegate( Object state ) {
            Thread.CurrentThread.CurrentCulture = culture;
            callback( state);
         } ;
      }

      // AES-128 keyed by the key's MD5, ECB, PKCS7 (default).
      public string Encrypt64( string text , string key )
      {
         using ( Aes aes = Aes.Create( ) )
         {
            aes.Key = MD5.Create( ).ComputeHash( Encoding.UTF8.GetBytes( key));
            aes.Mode = CipherMode.ECB;
            byte[] data = Encoding.UTF8.GetBytes( text);
            return Convert.ToBase64String( aes.CreateEncryptor( ).TransformFinalBlock( data, 0, data.Length)) ;
         }
      }
   }

}
namespace GeneXus.Utils {
   public class GXUtil
   {
      public static void SaveToEventLog( string source , Exception e )
      {
         Console.Error.WriteLine( source + ": " + e);
      }
   }

   public class GxRestService
   {
      protected IGxContext context ;
      protected bool RunAsMain = true ;
      public GxRestService( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
      }

      protected bool ProcessHeaders( string name )
      {
         return true ;
      }

      protected void WebException( Exception e )
      {
         OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
         response.StatusCode = HttpStatusCode.InternalServerError;
         response.StatusDescription = e.Message.Replace( '\r', ' ').Replace( '\n', ' ');
         Console.Error.WriteLine( e);
      }

      protected void Cleanup( )
      {
         context.CloseConnections( );
      }
   }

}
