/*
 * Parses the launch URL once into a shared instance and turns it into the text to send to the
 * printer. The path chooses the mode: /tpcl appends an XS command, built from query values or
 * defaults, after the data value; /senddata passes data through unchanged; /sendfile downloads
 * text from the http or https URL in datafile. Query pairs are split on semicolons, not
 * ampersands, and each value is URL-decoded. Parse failures are caught and reported by setting
 * parseResult to false and errorMessage to a resource string. getInstance() returns null until
 * getInstance(string) has run.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;

namespace SkyPrintWin
{
    public class URLData
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //ポートオープン用のパラメータ
        public static string CMD_TPCL = "/tpcl";
        public static string CMD_RECEIPT = "/receipt";
        public static string CMD_STATUS = "/status";

        //[1]URL引数 senddata，sendfile
        public static string CMD_SEND = "/senddata";
        public static string CMD_FILE = "/sendfile";

        //[2]URL引数 tpcl
        public static string PARA_DATA = "data";
        public static string PARA_PRINTNUMBER = "printnumber";
        public static string PARA_CUTINTERVAL = "cutinterval";
        public static string PARA_SENSORTYPE = "sensortype";
        public static string PARA_PRINTMODE = "printmode";
        public static string PARA_PRINTSPEED = "printspeed";
        public static string PARA_RIBBONTYPE = "ribbontype";
        public static string PARA_ROTATION = "rotation";
        public static string PARA_CODE_PAGE = "codepage";
        public static string PARA_AUTOSTATUS = "autostatus";

        //[3]URL引数 status返却用
        public static string PARA_CALLBACK = "callback";
        public static string PARA_RESULTCODE = "resultcode";
        public static string PARA_RESULTMESSAGE = "resultmessage";
        public static string PARA_STATUSCODE = "statuscode";
        public static string PARA_STATUSMESSAGE = "statusmessage";

        //[4]URL引数 その他拡張
        public static string PARA_AUTOCLOSE = "autoclose";
        public static string PARA_ENCODING = "encoding";
        public static string PARA_DATA_FILE = "datafile";

        //区切り文字
        public static char PARA_DELIMETER = ';'; //パラメータ区切り文字
        public static char PARA_EQUAL = '=';     //キーと値の区切り
        public static string PARA_QUERY = "?";   //クエリ開始文字

        //デフォルト引数値
        public static string DEFAULT_PRINTNUMBER = "0001";
        public static string DEFAULT_CUTINTERVAL = "000";
        public static string DEFAULT_SENSORTYPE = "0";
        public static string DEFAULT_ROTATION = "0";
        public static string DEFAULT_AUTOSTATUS = "0";
        public static string RESERVED_PARA_0 = "0";
        public static string RESERVED_PARA_1 = "1";
        public static string RESERVED_PARA_C = "C";
        public static string DEFAULT_ENCODING = "UTF-8";
        public static int DEFAULT_CODE_PAGE = 0;
        public static string DEFAULT_CODE_PAGE_STR = "0";


        public static string AUTOSTATUS_YES = "1";
        public static string AUTOCLOSE_YES = "1";
        public static string AUTOCLOSE_NO = "0";

        //プリンタコマンド固定値
        public static string CMD_BEGIN = "{";        //生成プリンタコマンド開始
        public static string CMD_END = "|}";         //生成プリンタコマンド終了
        public static string CMD_XS = "XS;I";
        public static string CMD_DELIMETER = ",";    //生成プリンタコマンド区切り文字
        
        /// <summary>
        /// Created by the first getInstance(string) call; later calls return the same object and
        /// ignore their URL, so the launch URL is parsed only once.
        /// </summary>
        private static URLData instance = null;

        public string urlAuthority;
        public string urlAbsolutePath;
        public string urlQuery;
        public string decodedUrl;
        public string printerCommand;
        /// <summary>
        /// Holds the raw autoclose value, or an empty string when the key is missing.
        /// </summary>
        public string autoClose { get; set; }
        public string errorMessage { get; set; }
        /// <summary>
        /// Starts true and is set to false by each failure path, which also puts the message to
        /// show in errorMessage.
        /// </summary>
        public bool parseResult { get; set; }
        /// <summary>
        /// Stays 0 when codepage is missing or not an integer, and also when parsing stops early
        /// for a missing data or datafile key.
        /// </summary>
        public int codePage { get; set; }
        /// <summary>
        /// Holds decoded values under undecoded keys, stays null if the URL itself could not be
        /// parsed, and gains an entry for every default looked up.
        /// </summary>
        public Dictionary<string, string> parameters;
        /// <summary>
        /// インスタンスを生成する（コンストラクタ）
        /// </summary>
        private URLData()
        {
            this.parseResult = true;
            this.errorMessage = string.Empty;
        }

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static URLData getInstance()
        {
            return instance;
        }

        /// <summary>
        /// インスタンスを生成する（ファクトリーメソッド）
        /// </summary>
        public static URLData getInstance(string url)
        {
            if (instance == null)
            {
                instance = new URLData();
                URLData.analyzeUrl(url);
            }

            return URLData.instance;
        }

        private static void analyzeUrl(string url)
        {
            try
            {
                // An empty or relative string makes this constructor throw, which lands in the
                // catch below.
                Uri uri = new Uri(url);
                instance.urlAuthority = uri.Authority;
                instance.urlAbsolutePath = uri.AbsolutePath;
                instance.urlQuery = uri.Query;
                // Decoded while the leading ? is still present, so decodedUrl keeps it; it is only
                // logged here.
                instance.decodedUrl = HttpUtility.UrlDecode(instance.urlQuery);

                //先頭に '?' がついていたら除去
                if (instance.urlQuery.StartsWith(PARA_QUERY))
                {
                    instance.urlQuery = instance.urlQuery.Remove(0, 1);
                }

                log.Info("URL解析完了");
                log.Info("Authority："+ instance.urlAuthority);
                log.Info("AbsolutePath："+ instance.urlAbsolutePath);
                log.Info("Query："+ instance.urlQuery);
                log.Info("Decode："+ instance.decodedUrl);

                List<string> keyValuePairs = new List<string>();
                // An empty query yields one empty string, which the loop below skips as invalid.
                keyValuePairs.AddRange(instance.urlQuery.Split(PARA_DELIMETER));

                instance.parameters = new Dictionary<string, string>();
                foreach (string pair in keyValuePairs)
                {
                    // Splitting at the first = only keeps later ones in the value, so a=b=c gives
                    // key a and value b=c. A pair with no =, such as the empty piece after a
                    // trailing semicolon, is skipped.
                    string[] splitedString = pair.Split(new char[] { PARA_EQUAL }, 2);
                    if (splitedString.Length < 2)
                    {
                        log.Info("無効なパラメータ:" + pair);
                        continue;
                    }
                    // Only the value is decoded; the key is matched as it appears in the query,
                    // and matching is case-sensitive.
                    string value = HttpUtility.UrlDecode(splitedString[1]);
                    // A repeated key makes Add throw, and the outer catch then reports the whole
                    // URL as invalid.
                    instance.parameters.Add(splitedString[0], value);
                    log.Info("パラメータ抽出:" + splitedString[0] + " = " + value);
                }

                // The empty default is also stored in parameters, so autoclose is present
                // afterwards whether or not the URL had it.
                instance.autoClose = URLData.getParamOrDefaultValue(PARA_AUTOCLOSE, string.Empty);

                if (instance.urlAbsolutePath == CMD_TPCL)
                {
                    // Returning here skips makeCodePage, so codePage keeps its initial 0.
                    if (instance.parameters.ContainsKey(PARA_DATA) == false)
                    {
                        instance.errorMessage = Properties.Resources.ERROR_DATA_PARAM;
                        instance.parseResult = false;
                        log.Error("[data]パラメータが指定されていません");
                        return;
                    }
                    instance.printerCommand = URLData.makePrinterCommand();
                    log.Info("TPCLコマンド作成：" + instance.printerCommand);
                }
                else if (instance.urlAbsolutePath == CMD_SEND)
                {
                    if (instance.parameters.ContainsKey(PARA_DATA) == false)
                    {
                        instance.errorMessage = Properties.Resources.ERROR_DATA_PARAM;
                        instance.parseResult = false;
                        log.Error("[data]パラメータが指定されていません");
                        return;
                    }
                    instance.printerCommand = URLData.makeSendCommand();
                    log.Info("SendDataコマンド作成：" + instance.printerCommand);
                }
                else if (instance.urlAbsolutePath == CMD_FILE)
                {
                    if (instance.parameters.ContainsKey(PARA_DATA_FILE) == false)
                    {
                        instance.errorMessage = Properties.Resources.ERROR_DATAFILE_PARAM;
                        instance.parseResult = false;
                        log.Error("[datafile]パラメータが指定されていません");
                        return;
                    }
                    // makeDataFileCommand sets its own error state and returns an empty string on
                    // failure, so this log line runs either way.
                    instance.printerCommand = URLData.makeDataFileCommand();
                    log.Info("DataFileコマンド作成：" + instance.printerCommand);
                }
                else
                {
                    // An unknown path still falls through to makeCodePage, so codePage is set even
                    // though parsing failed.
                    instance.errorMessage = Properties.Resources.ERROR_COMMAND;
                    instance.parseResult = false;
                    instance.printerCommand = string.Empty;
                    log.Error("tpcl/senddata/sendfile以外のコマンドは無効です");
                }

                instance.codePage = URLData.makeCodePage();

            }
            catch (Exception)
            {
                // Only the string fields are reset here; parameters, autoClose and codePage keep
                // whatever earlier steps stored.
                log.Error("URL解析エラー");
                instance.errorMessage = Properties.Resources.ERROR_URL;
                instance.parseResult = false;
                instance.urlAuthority = string.Empty;
                instance.urlAbsolutePath = string.Empty;
                instance.urlQuery = string.Empty;
                instance.printerCommand = string.Empty;
                instance.decodedUrl = string.Empty;
            }

        }

        private static int makeCodePage()
        {
            string codePageStr = URLData.getParamOrDefaultValue(PARA_CODE_PAGE, DEFAULT_CODE_PAGE_STR);
            int value;
            // For example, codepage=abc fails to parse and gives 0, while a missing key stores and
            // parses the string 0.
            if ( int.TryParse(codePageStr, out value) == false)
            {
                value = DEFAULT_CODE_PAGE;
            }
            log.Info("CodePage：" + value);
            return value;
        }

        private static string makePrinterCommand()
        {
            StringBuilder printerCommand = new StringBuilder();

            // With the query data=AB;printnumber=0002 and nothing else, the result is
            // AB{XS;I,0002,0000C1000|}: the data comes first, and the fields after the second
            // comma are joined without separators.
            printerCommand.Append(instance.parameters[PARA_DATA]);
            printerCommand.Append(CMD_BEGIN);
            printerCommand.Append(CMD_XS);
            printerCommand.Append(CMD_DELIMETER);
            // A key that is present with an empty value, as in printnumber=, gives an empty field
            // rather than the default.
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_PRINTNUMBER, DEFAULT_PRINTNUMBER));
            printerCommand.Append(CMD_DELIMETER);
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_CUTINTERVAL, DEFAULT_CUTINTERVAL));
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_SENSORTYPE, DEFAULT_SENSORTYPE));
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_PRINTMODE, RESERVED_PARA_C));
            //予約パラメータ
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_PRINTSPEED, RESERVED_PARA_1));
            //予約パラメータ
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_RIBBONTYPE, RESERVED_PARA_0));
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_ROTATION, DEFAULT_ROTATION));
            printerCommand.Append(URLData.getParamOrDefaultValue(PARA_AUTOSTATUS, DEFAULT_AUTOSTATUS));
            printerCommand.Append(CMD_END);

            return printerCommand.ToString();
        }

        private static string makeSendCommand()
        {
            StringBuilder printerCommand = new StringBuilder();
            printerCommand.Append(instance.parameters[PARA_DATA]);

            return printerCommand.ToString();
        }

        private static string makeDataFileCommand()
        {
            WebClient wc;

            try
            {
                wc = new WebClient();

                string encoding = getParamOrDefaultValue(PARA_ENCODING, DEFAULT_ENCODING);
                // The comparison is case-insensitive, so utf8 becomes UTF-8 and sjis becomes SJIS.
                // Any other name, including the default UTF-8, goes to GetEncoding as given.
                if (encoding.ToUpper().Equals("UTF8"))
                {
                    encoding = DEFAULT_ENCODING;
                }
                else if (encoding.ToUpper().Equals("SJIS"))
                {
                    encoding = "SJIS";
                }
                // GetEncoding throws for names it does not know, and the catch turns that into the
                // encoding error.
                wc.Encoding = Encoding.GetEncoding(encoding); 

            }
            catch (Exception)
            {
                instance.errorMessage = Properties.Resources.ERROR_ENCODING_PARAM;
                instance.parseResult = false;
                log.Error("[encoding]パラメータが不正です");
                return string.Empty;
            }

            try
            {
                Uri dataFileUri;
                // Only absolute http or https URLs are downloaded; anything else, such as a file
                // path, is reported as a download failure.
                if (Uri.TryCreate(instance.parameters[PARA_DATA_FILE], UriKind.Absolute, out dataFileUri) == false
                    || (dataFileUri.Scheme != Uri.UriSchemeHttp && dataFileUri.Scheme != Uri.UriSchemeHttps))
                {
                    instance.errorMessage = Properties.Resources.ERROR_DATAFILE_GET;
                    instance.parseResult = false;
                    log.Error("[datafile]パラメータのURLが不正です");
                    return string.Empty;
                }
                // The downloaded text, decoded with the encoding set above, becomes the printer
                // command as is.
                return wc.DownloadString(dataFileUri);
            }
            catch (Exception ex)
            {
                // Network and HTTP errors from DownloadString end here with the same message as an
                // invalid URL, and the exception text is logged.
                instance.errorMessage = Properties.Resources.ERROR_DATAFILE_GET;
                instance.parseResult = false;
                log.Error("データファイル取得にエラーが発生しました");
                log.Error(ex.ToString());
                return string.Empty;
            }
            
        }


        private static string getParamOrDefaultValue(string paramName, string paramDefaultValue)
        {
            // An existing key wins even if its value is empty; the default is returned only for
            // absent keys.
            if (instance.parameters.ContainsKey(paramName) == true)
            {
                return instance.parameters[paramName];
            }
            else
            {
                // Storing the default means later lookups, and any caller reading parameters, see
                // the value that was actually used.
                instance.parameters.Add(paramName, paramDefaultValue);
                return paramDefaultValue;
            }
        }

    }
}
