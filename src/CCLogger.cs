using System;
using System.Runtime.InteropServices;

namespace BradaLia
{
	public class CCLogger
	{

		// line feed in utf-8
		public const string UTF8_LINEFEED = "\n";

		// class name
		private const string CLASS_NAME = "CCLogger";

		/// <summary>
		/// This holds an embedded revision marker string; it is private and nothing in this class
		/// reads it.
		/// </summary>
		private const string BI = "$Revision: @(#)36 1.7 NETAGENT/ws/code/dotnet/src/agent/CCLogger.cs, tesm.dc.net, ITCAM4SOA 05/08/11 17:43:05 $";

		/**
		 * CCLogger class definition.
		 * This class imports the Logger functions and constants required for .NET agent.
		 *
		 */

		/**
		 *  log event property types
		 */
		public const int CCG_BOOL = 501;		// properties of type bool
		/// <summary>
		/// These type codes run consecutively from 501 to 507 and are passed to the native library,
		/// so their values must match it exactly.
		/// </summary>
		public const int CCG_INT = 502;			// properties of type int
		public const int CCG_LONG = 503;		// properties of type long
		public const int CCG_FLOAT = 504;		// properties of type float
		public const int CCG_DOUBLE = 505;		// properties of type double
		public const int CCG_CHAR = 506;		// properties of type char
		public const int CCG_STRING = 507;		// properties of type string

		/**
		 * Well-known object names
		 *
		 *   Fixups will determine what to do if the expected objects aren't defined.
		 */

		public const string CCG_BASICLOGGER = "ccg_basiclogger";
		/// <summary>
		/// These are object names looked up in the native configuration, and they are matched as
		/// literal strings.
		/// </summary>
		public const string CCG_PDLOGGER = "ccg_pdlogger";
		public const string CCG_LEVELFILTER = "ccg_levelfilter";
		public const string CCG_CONSOLEHANDLER = "ccg_consolehandler";
		public const string CCG_FILEHANDLER = "ccg_filehandler";
		public const string CCG_BASICFORMATTER = "ccg_basicformatter";
		public const string CCG_XMLFORMATTER = "ccg_xmlformatter";

		/**
		 *    Logger Standard Properties
		 */

		public const string CCG_PROP_CLASSNAME = "className"; //CCG:QWPG0141
		/// <summary>
		/// Property names are handed to the native setter unchanged, so their spelling and case
		/// must match what the library expects.
		/// </summary>
		public const string CCG_PROP_DESC = "description"; // property names		//CCG:CCG0294
		public const string CCG_PROP_DESC_FILE = "descriptionFile";
		public const string CCG_PROP_DESC_SET = "descriptionSet";
		public const string CCG_PROP_DESC_KEY = "descriptionKey";
		public const string CCG_PROP_LOGGING = "logging";
		public const string CCG_PROP_LISTENERS = "listenerNames";
		public const string CCG_PROP_LOG_INTERNAL_ERRS = "logInternalErrs";
		public const string CCG_PROP_LEVEL = "level";
		public const string CCG_PROP_ORG_NAME = "organization";
		public const string CCG_PROP_PROD_NAME = "product";
		public const string CCG_PROP_COMP_NAME = "component";
		public const string CCG_PROP_CLIENT_NAME = "client";
		public const string CCG_PROP_SERVER_NAME = "server";
		public const string CCG_PROP_PRODUCT_ID = "productInstance";
		public const string CCG_PROP_SERVER_FMT = "serverFormat";
		public const string CCG_PROP_FORMATTER_NAME = "formatterName";
		public const string CCG_PROP_FILE_NAME = "fileName";
		public const string CCG_PROP_FILE_ENCODING = "fileEncoding";
		public const string CCG_PROP_FILE_PERMISSION = "filePermission";
		public const string CCG_PROP_DIR_PERMISSION = "dirPermission";
		public const string CCG_PROP_MPFILE_SEM_KEY = "MPFileSemKey";
		public const string CCG_PROP_MAX_FILES = "maxFiles";
		public const string CCG_PROP_MAX_FILE_BYTES = "maxFileBytes";		//CCG:QWPG1252
		public const string CCG_PROP_MAX_FILE_SIZE = "maxFileSize";		//CCG:QWPG1252
		public const string CCG_PROP_APPEND_FILES = "appending";
		public const string CCG_PROP_DATE_TIME_FORMAT = "dateTimeFormat";
		public const string CCG_PROP_FORMAT_SEPARATOR = "separator";
		public const string CCG_PROP_FORCE_AS_MSG = "forceAsMessage";
		public const string CCG_PROP_FORCE_AS_TRC = "forceAsTrace";
		public const string CCG_PROP_COMPONENT_ID = "componentId";
		public const string CCG_PROP_ACTION_ID = "actionId";
		public const string CCG_PROP_CORRELATION_ID = "correlationId";
		public const string CCG_PROP_PROCESS_ID = "processId";
		public const string CCG_PROP_THREAD_NAME = "threadId";					//CCG:QWPG1252
		public const string CCG_PROP_PDXML_SINGLE_COMP = "singleComponent";
		public const string CCG_PROP_PDXML_SINGLE_PROD_ID = "singleProductId";
		public const string CCG_PROP_PDXML_SINGLE_PROD_NAME = "singleProduct";
		public const string CCG_PROP_PDXML_SINGLE_SERVER = "singleServer";

		/**
		 * Standard properties set by CCGLogEvent functions
		 */
		public const string CCG_PROP_SRCFILE = "ccg_prop_srcfile";
		public const string CCG_PROP_SRCLINE = "ccg_prop_srcline";
		public const string CCG_PROP_SRCFUNCTION = "ccg_prop_srcfunction";

		/**
		 * Log Event levels
		 */
		public const int CCG_LEVEL_OFF = 9999;
		/// <summary>
		/// A higher number means a more severe level, and OFF sits above FATAL. For example, a
		/// logger at WARN (5000) passes ERROR (6000) but drops INFO (4000).
		/// </summary>
		public const int CCG_LEVEL_FATAL = 7000;
		public const int CCG_LEVEL_ERROR = 6000;
		public const int CCG_LEVEL_WARN = 5000;
		public const int CCG_LEVEL_INFO = 4000;
		public const int CCG_LEVEL_DEBUG_MIN = 3000;
		public const int CCG_LEVEL_DEBUG_MID = 2000;
		public const int CCG_LEVEL_DEBUG_MAX = 1000;
		public const int CCG_LEVEL_ALL = 0;
		/// <summary>
		/// UNKNOWN is negative, so it falls below ALL (0) in any numeric comparison.
		/// </summary>
		public const int CCG_LEVEL_UNKNOWN = -9999;

		/// <summary>
		/// This function initializes the log4c toolkit files.  This method must be called
		/// before any other log4c method.  The default configuration file is used and hence a
		/// non-null value is passed.
		/// </summary>
		/// <returns>
		/// Returns 0 when the file is not successfully opened.
		/// </returns>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern byte CCgOpenToolkit(string propFile);


		/// <summary>
		/// This function closes the log4c toolkit files and is called when the
		/// the user no longer wants to log events.  Any cleanup should be performed
		/// through this function
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgCloseToolkit();

		/// <summary>
		/// Fetches the object with property "desc" specified.  Or, if desc is null,
		/// the object with property "name".  If not found, an empty object
		/// with the desired class is returned.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CCgGetObject(string objName,
		                                           string className);

		/// <summary>
		/// Set an up to 32 char name for a property in an object.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CCgSetObjProp(IntPtr obj, string propName, string propValue);


		/// <summary>
		/// Register a formatter class
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgAddFormatterClass(string name,  IntPtr desc,
		                                                 IntPtr fAllocVars, IntPtr fFreeVars,
		                                                 IntPtr fCfgChange, FormatFunctionPtr fFormat,
		                                                 IntPtr fGetHeader, IntPtr fGetTrailer,
		                                                 IntPtr fBindMsg);

		/// <summary>
		/// Checks to see if a log manager configuration has been committed
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern byte CCgLogMgrHasCfg(string cfgName);

		/// <summary>
		/// Applies a log manager configuration.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern byte CCgLogMgrApplyCfg(string cfgName);


		/// <summary>
		/// Binds a message to a log event.
		/// <para>
		/// We can't dynamically create messages, so we'd like to bind messages from the
		/// message objects to log events just before formatters use them.  If the log
		/// event has a formatString, we use sprintf to format the string year1, using
		/// the log event properties.
		/// <para>
		/// Each time we're called, we do one of three things:
		/// <para>
		/// (1) reuse the existing msg buffer (if big enough),
		/// <para>
		/// (2) replace the existing buffer with a bigger buffer, or
		/// <para>
		/// (3) don't change anything.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CCgBindEventMsg(IntPtr ev, IntPtr fBindMsg);


		/// <summary>
		/// Returns the time when the log event was created.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern long CCgGetEventTime(IntPtr ev);


		/// <summary>
		/// Returns the numerical level associated with the log event.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int CCgGetEventLevel(IntPtr ev);


		/// <summary>
		///  Return a property, given its name
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CCgGetEventProp(IntPtr logEvent, string name, ref byte ok);


		/// <summary>
		/// Binds an internationalized message  to a log event.
		/// <para>
		/// If the log event has a node property "i18msg", we
		/// fetch a message from that message object.  We use the log event
		/// properties to substitute values into the formatted message, and
		/// set the log event message property.
		/// <para>
		/// Each time we're called, we do one of three things:
		/// <para>
		/// (1) reuse the existing msg buffer (if big enough),
		/// <para>
		/// (2) replace the existing buffer with a bigger buffer, or
		/// <para>
		/// don't change anything.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr ccgIntlBindI18Msg(IntPtr msg);

		/// <summary>
		/// This function determines if a message should be logged or not based on the 
		/// logging level passed in.  This function could be removed if the generated
		/// log macro check in log4c.h could be replaced with a .net function.
		/// </summary>
		/// <returns>
		/// 1 is returned if the message should be logged, otherwise 0 is returned
		/// </returns>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern byte CCgIsLoggable(IntPtr logger, int level);

		/// <summary>
		/// Logs a plain text message, whatever the logger's level.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgLogText(IntPtr logger, string msg, IntPtr props);

		/// <summary>
		/// Logs a trace message with its source file, function and line.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgLogDebugMin(IntPtr logger, string srcFile, string srcFunction, int srcLine, string msg, IntPtr props);

		/// <summary>
		/// Log a message from a catalog's message set and key; msg is the default text.
		/// </summary>
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgLogWarn(IntPtr logger, string catalog, int msgSet, int msgKey, string msg, IntPtr props);

		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgLogError(IntPtr logger, string catalog, int msgSet, int msgKey, string msg, IntPtr props);

		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void CCgLogFatal(IntPtr logger, string catalog, int msgSet, int msgKey, string msg, IntPtr props);



		// Logger type definitions

		//Structure for a log event

		public struct CCgEventImpl
		{
			/// <summary>
			/// The field order and types mirror the native event layout and must not be reordered.
			/// Without an explicit layout attribute, the default sequential layout and the
			/// platform's packing decide the offsets.
			/// </summary>
			internal byte isMessage;
			internal long time;
			internal int level;
			internal IntPtr msg;
			internal IntPtr messageId;
			internal IntPtr props;
		}

		//  C# string functionality

		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr TosMemoryMalloc(int size);

		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void TosMemoryFree(IntPtr address);

		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr TosStringCpy(IntPtr destination, IntPtr source);

		/// <summary>
		/// A zero pointer kept under a C-style name.
		/// </summary>
		static readonly IntPtr NULL = global::System.IntPtr.Zero;
		/// <summary>
		/// This allocates one unmanaged ANSI copy of the line feed when the type is first used; it
		/// stays allocated for the life of the process.
		/// </summary>
		static readonly IntPtr utf8LineFeed = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(UTF8_LINEFEED);

		/*
		* String buffer implementation
		*/
		public struct CxStringBuff
		{
			/// <summary>
			/// The length does not count the terminator, and the native checks require capacity to
			/// be greater than length.
			/// </summary>
			internal int length;
			internal int capacity;
			internal IntPtr text;
		}

		/*
		 * Take (consitute) a string.  The caller owns the returned string.
		 *
		 * RETURNS: instance char* or NULL
		 *
		 * Consistency check.  For a buff (passed from a C caller):
		 *    buff.length>=0
		 *    buff.capacity>buff.length
		 *    buff.text[buff.length]==0 terminator
		 *    buff.text has "text" as above, length==buff.length
		 */
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CxStringBuffTakeStr(ref CxStringBuff buff);

		/*
		 * Copy a string.
		 *
		 * RETURNS: instance char* or NULL
		 *
		 * Consistency check.  For a buff (passed from a C caller):
		 *    buff.length>=0
		 *    buff.capacity>buff.length
		 *    buff.text[buff.length]==0 terminator
		 *    buff.text has "text" as above, length==buff.length
		 */
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CxStringBuffCopyStr(ref CxStringBuff buff);

		/* 
		 * Append a C string to the string buffer.
		 *
		 * RETURNS: 0 on memory error, non-zero otherwise
		 *
		 * Consistency check.  For a buff (passed from a C caller):
		 *    buff.length>=0
		 *    buff.capacity>buff.length
		 *    buff.text[buff.length]==0 terminator
		 *    buff.text has "text" as above, length==buff.length
		 *
		 * EFFECTS:
		 *    copies string s to a location in buff, starting at buff.length.
		 *    nul char is also copied to buffer (this method has no size arg).
		 */
		[DllImport("ke4libcclog.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern byte CxStringBuffAppendStr(ref CxStringBuff buff, IntPtr s);

		// defn FormatFunction
		public delegate IntPtr FormatFunctionPtr(IntPtr formatter, IntPtr logEvent);

		// defn ccgI18MsgImpl

		public struct ccgI18MsgImpl
		{
			/// <summary>
			/// This mirrors the native message record field by field, so the order must stay as it
			/// is.
			/// </summary>
			internal IntPtr msgCatalog;
			internal int msgSet;
			internal int msgKey;
			internal IntPtr msgText;
			internal IntPtr msgParms;
		}
		/// <summary>
		/// The logger fields are set only when the toolkit reports success (1). On any other
		/// return, Logger stays zero and LoggerName and Catalog stay null, and the constructor
		/// reports nothing to the caller.
		/// </summary>
		public CCLogger(string loggerName, string propertiesFile, string catalogName)
		{

			if (CCgOpenToolkit(propertiesFile) == 1)
			{
				this.LoggerName = loggerName;
				// A null class name is passed, and the native comment says it returns an empty
				// object when the name is not found.
				this.Logger = CCgGetObject(this.LoggerName, null);
				this.Catalog = catalogName;
			}

		}

		public nint Logger
		{
			get
			{
				return logger;
		}
			
		set
			{
	            logger = value;
		}
		}
        public nint FileHandler
		{
			
			get
			{
	              return fileHandler;
		}
			
			set
			{
	            fileHandler = value;
		}
		}
		
		public string Catalog
		{
			
			get
			{
	            return catalog;
		}
			set
			{
				catalog = value;
			}
		}
		
		public string LoggerName
		{
			
			get
			{
				return loggerName;
		}
			
		set
			{
	            loggerName = value;
		}
		}

			// The following property can be used to explicitly request the use of
			// the file handler object. 
			
			public String FileHandlerName
			{
				
				get
				{
					return fileHandlerName;
		}
				
				set
				{
	                fileHandlerName = value;
		}
		}

		// The following method can be used to explicitly request the use the file handler object.
	    public void SetFileHandler(string handlerName)
	    {
	      FileHandlerName = handlerName;
          // The name is stored before the lookup so that FileHandlerName and FileHandler always
          // refer to the same handler.
          FileHandler = CCgGetObject(FileHandlerName, null);
	    }
        
        private static IntPtr ccgIntlBindI18MsgEx(IntPtr msg)
        {
            
           // The returned pointer belongs to the native side.
           return ccgIntlBindI18Msg(msg);
		}

		private nint logger;
		private String loggerName;
		private nint fileHandler;
		private String fileHandlerName;
	    private String catalog;
	}


	}
