using System;
using GeneXus.Application;
using GeneXus.Cryptography;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using GeneXus.Programs;
using GeneXus.Procedure;
using GeneXus.Reorg;
using GeneXus.Resources;
using GeneXus.Service;
using GeneXus.Utils;
using System.ServiceModel;
using System.Xml.Serialization;
namespace GeneXus.Programs {
   [System.ServiceModel.ServiceContractAttribute(Namespace="GeneXus.Programs.ws_encrypt_services")]
   [System.ServiceModel.ServiceBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple)]
   [System.ServiceModel.Activation.AspNetCompatibilityRequirementsAttribute(RequirementsMode=System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
   public class ws_encrypt_services : GxRestService
   {
      [System.ServiceModel.OperationContractAttribute]
      [System.ServiceModel.Web.WebInvokeAttribute(Method="POST" , BodyStyle=System.ServiceModel.Web.WebMessageBodyStyle.Wrapped, ResponseFormat=System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate="/")]
      public void execute( string text ,
                           out string encrypt )
      {
         // Assigning the out value first means callers get an empty string when the headers are
         // rejected or the worker throws.
         encrypt = "";
         try
         {
            // When header processing fails the call returns at once and no key lookup or
            // encryption runs.
            if ( ! ProcessHeaders("ws_encrypt") )
            {
               return  ;
            }
            // The worker shares this service's context, so its constructor sets IsMain to false,
            // and the next line replaces that with RunAsMain so its cleanup closes connections
            // only when this request runs as main.
            ws_encrypt worker = new GeneXus.Programs.ws_encrypt(context) ;
            worker.IsMain = RunAsMain ;
            worker.execute( text,out encrypt );
            worker.cleanup( );
         }
         catch ( Exception e )
         {
            // Any exception from the headers, the lookup or the encryption goes to WebException
            // instead of propagating, and encrypt keeps whatever value it had.
            WebException(e);
         }
         finally
         {
            // Runs after a normal return, an early return or a handled exception.
            Cleanup();
         }
      }

   }
   /// <summary>
   /// Looks up a key in the PCParametro table, falls back to a literal key when no row matches, and
   /// returns the input text encrypted with that key through Encrypt64.
   /// </summary>
   public class ws_encrypt : GXProcedure
   {
      /// <summary>
      /// Standalone form: it builds its own context and data stores and is marked main, so cleanup
      /// closes the connections it opened.
      /// </summary>
      public ws_encrypt( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsSC3 = context.GetDataStore("SC3");
         dsSOF = context.GetDataStore("SOF");
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("WorkWithPlusTheme");
      }

      /// <summary>
      /// Embedded form: it reuses the caller's context and is not main, so cleanup leaves the
      /// caller's connections open.
      /// </summary>
      public ws_encrypt( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsSC3 = context.GetDataStore("SC3");
         dsSOF = context.GetDataStore("SOF");
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// initialize must run before executePrivate because it creates the row buffers and the
      /// cursor provider that the query loop reads.
      /// </summary>
      public void execute( string aP0_text ,
                           out string aP1_encrypt )
      {
         this.AV9text = aP0_text;
         this.AV10encrypt = "" ;
         initialize();
         executePrivate();
         aP1_encrypt=this.AV10encrypt;
      }

      /// <summary>
      /// The out value is written into a field only to satisfy execute's signature; the result is
      /// read back from AV10encrypt.
      /// </summary>
      public string executeUdp( string aP0_text )
      {
         execute(aP0_text, out aP1_encrypt);
         return AV10encrypt ;
      }

      /// <summary>
      /// The lookup and encryption run on a thread-pool worker using a new instance that takes its
      /// submit settings from this context.
      /// </summary>
      public void executeSubmit( string aP0_text ,
                                 out string aP1_encrypt )
      {
         ws_encrypt objws_encrypt;
         objws_encrypt = new ws_encrypt();
         objws_encrypt.AV9text = aP0_text;
         objws_encrypt.AV10encrypt = "" ;
         objws_encrypt.context.SetSubmitInitialConfig(context);
         objws_encrypt.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem( GXProcedure.PropagateCulture( new System.Threading.WaitCallback( executePrivateCatch )), objws_encrypt);
         aP1_encrypt=this.AV10encrypt;
      }

      /// <summary>
      /// Thread-pool entry point: it logs the failure to the event log under a fixed source name
      /// and then rethrows it.
      /// </summary>
      private void executePrivateCatch( Object stateInfo )
      {
         try
         {
            ((ws_encrypt)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("Upgrades for Test", e);
            throw e;
         }
      }

      void executePrivate( )
      {
         // This flag stays 0 unless the cursor yields at least one row, and the fallback below
         // checks it.
         AV13GXLvl1 = 0;
         /* Using cursor P00672 */
         pr_default.execute(0);
         // The loop reads rows until the cursor status is 101. Each row copies its columns out of
         // the one-element buffers that getResults fills.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A34PCParametroAtributo = P00672_A34PCParametroAtributo[0] ;
            n34PCParametroAtributo = P00672_n34PCParametroAtributo[0] ;
            A33PCParametroTipo = P00672_A33PCParametroTipo[0] ;
            n33PCParametroTipo = P00672_n33PCParametroTipo[0] ;
            A35PCParametroValor = P00672_A35PCParametroValor[0] ;
            n35PCParametroValor = P00672_n35PCParametroValor[0] ;
            A32PCParametroID = P00672_A32PCParametroID[0] ;
            AV13GXLvl1 = 1;
            // Each matching row overwrites the key, so the row with the highest PCParametroID
            // wins. For example, with matching rows whose IDs are 3 and 7, the value from ID 7 is
            // used.
            AV8Key = A35PCParametroValor;
            pr_default.readNext(0);
         }
         pr_default.close(0);
         if ( AV13GXLvl1 == 0 )
         {
            AV8Key = "<ENCRYPTION_KEY>";
         }
         // The result is set before cleanup, so execute can still read AV10encrypt after the
         // context is released.
         AV10encrypt = Encrypt64( AV9text, AV8Key);
         cleanup();
      }

      public override void cleanup( )
      {
         CloseOpenCursors();
         // Only an instance that owns its context closes the connections, which keeps a caller's
         // shared context usable.
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Every output array has exactly one slot, because the cursor buffers one row at a time.
      /// Their order in the provider's Object array (values, null flags, ID) matches buf indexes 0
      /// to 6 in getResults.
      /// </summary>
      public override void initialize( )
      {
         scmdbuf = "";
         P00672_A34PCParametroAtributo = new string[] {""} ;
         P00672_n34PCParametroAtributo = new bool[] {false} ;
         P00672_A33PCParametroTipo = new string[] {""} ;
         P00672_n33PCParametroTipo = new bool[] {false} ;
         P00672_A35PCParametroValor = new string[] {""} ;
         P00672_n35PCParametroValor = new bool[] {false} ;
         P00672_A32PCParametroID = new long[1] ;
         A34PCParametroAtributo = "";
         A33PCParametroTipo = "";
         A35PCParametroValor = "";
         AV8Key = "";
         pr_default = new DataStoreProvider(context, new ws_encrypt__default(),
            new Object[][] {
                new Object[] {
               P00672_A34PCParametroAtributo, P00672_n34PCParametroAtributo, P00672_A33PCParametroTipo, P00672_n33PCParametroTipo, P00672_A35PCParametroValor, P00672_n35PCParametroValor, P00672_A32PCParametroID
               }
            }
         );
         context.Gx_err = 0;
      }

      private short AV13GXLvl1 ;
      private long A32PCParametroID ;
      private string scmdbuf ;
      private bool n34PCParametroAtributo ;
      private bool n33PCParametroTipo ;
      private bool n35PCParametroValor ;
      private string A35PCParametroValor ;
      private string AV9text ;
      private string AV10encrypt ;
      private string A34PCParametroAtributo ;
      private string A33PCParametroTipo ;
      private string AV8Key ;
      private IGxDataStore dsSC3 ;
      private IGxDataStore dsSOF ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private string[] P00672_A34PCParametroAtributo ;
      private bool[] P00672_n34PCParametroAtributo ;
      private string[] P00672_A33PCParametroTipo ;
      private bool[] P00672_n33PCParametroTipo ;
      private string[] P00672_A35PCParametroValor ;
      private bool[] P00672_n35PCParametroValor ;
      private long[] P00672_A32PCParametroID ;
      private string aP1_encrypt ;
   }

   /// <summary>
   /// Supplies the single cursor definition and maps its result columns into the procedure's
   /// buffers.
   /// </summary>
   public class ws_encrypt__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         };
      }

      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         // The definitions live in a static field and are built on first use, so every instance
         // shares them.
         if ( def == null )
         {
            Object[] prmP00672;
            prmP00672 = new Object[] {
            } ;
            // The query takes no parameters. It selects only rows with type ENCRIPTAR and
            // attribute KEY, ordered by ID, which the key loop relies on.
            def= new CursorDef[] {
                new CursorDef("P00672", "SELECT [PCParametroAtributo], [PCParametroTipo], [PCParametroValor], [PCParametroID] FROM [PCParametro] WHERE ([PCParametroTipo] = 'ENCRIPTAR') AND ([PCParametroAtributo] = 'KEY') ORDER BY [PCParametroID] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00672,100, GxCacheFrequency.OFF ,false,false )
             };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               // Column positions 1 to 4 follow the SELECT list. Each value is paired with its
               // wasNull flag, and the value column is read as a long varchar.
               case 0 :
                  ((string[]) buf[0])[0] = rslt.getVarchar(1);
                  ((bool[]) buf[1])[0] = rslt.wasNull(1);
                  ((string[]) buf[2])[0] = rslt.getVarchar(2);
                  ((bool[]) buf[3])[0] = rslt.wasNull(2);
                  ((string[]) buf[4])[0] = rslt.getLongVarchar(3);
                  ((bool[]) buf[5])[0] = rslt.wasNull(3);
                  ((long[]) buf[6])[0] = rslt.getLong(4);
                  break;
         }
      }

      /// <summary>
      /// No cursor takes parameters, so nothing is bound here.
      /// </summary>
      public void setParameters( int cursor ,
                                 IFieldSetter stmt ,
                                 Object[] parms )
      {
         switch ( cursor )
         {
         }
      }

   }

}
