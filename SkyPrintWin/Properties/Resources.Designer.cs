namespace SkyPrintWin.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスによって使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SkyPrintWin.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   印刷完了と誤認識しないようご注意ください。
        /// </summary>
        internal static string ERROR_CLOSE {
            get {
                return ResourceManager.GetString("ERROR_CLOSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   無効なコマンドが指定されました
        /// </summary>
        internal static string ERROR_COMMAND {
            get {
                return ResourceManager.GetString("ERROR_COMMAND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   data パラメータが存在しないかデータ長が0の場合です
        ///
        ///データを正しく送信してください
        /// </summary>
        internal static string ERROR_DATA_PARAM {
            get {
                return ResourceManager.GetString("ERROR_DATA_PARAM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   データファイルの取得に失敗しました
        ///
        ///URL等を確認してください
        /// </summary>
        internal static string ERROR_DATAFILE_GET {
            get {
                return ResourceManager.GetString("ERROR_DATAFILE_GET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   datafileパラメータが指定されていません
        /// </summary>
        internal static string ERROR_DATAFILE_PARAM {
            get {
                return ResourceManager.GetString("ERROR_DATAFILE_PARAM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   encodingパラメータが不正です
        /// </summary>
        internal static string ERROR_ENCODING_PARAM {
            get {
                return ResourceManager.GetString("ERROR_ENCODING_PARAM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンタにテスト印字用のデータがありません
        /// </summary>
        internal static string ERROR_NO_TESTDATA {
            get {
                return ResourceManager.GetString("ERROR_NO_TESTDATA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   印字する対象のパラメータがありません
        /// </summary>
        internal static string ERROR_NODATA {
            get {
                return ResourceManager.GetString("ERROR_NODATA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンタのポートを開くのに失敗しました。
        ///
        ///プリンタドライバを確認してください
        /// </summary>
        internal static string ERROR_OPENPORT {
            get {
                return ResourceManager.GetString("ERROR_OPENPORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンタの印字に失敗しました。
        ///
        ///プリンタが切断されているので
        ///プリンタドライバを確認してください
        /// </summary>
        internal static string ERROR_PRINT {
            get {
                return ResourceManager.GetString("ERROR_PRINT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンタの起動に失敗しました
        ///
        ///ファイルが破損していないかご確認ください。
        /// </summary>
        internal static string ERROR_START {
            get {
                return ResourceManager.GetString("ERROR_START", resourceCulture);
            }
        }
        
        /// <summary>
        ///   テスト印字を試みましたがプリンタドライバの
        ///初期化ができません。
        ///
        ///プリンタドライバを確認してください
        /// </summary>
        internal static string ERROR_TESTPRINT {
            get {
                return ResourceManager.GetString("ERROR_TESTPRINT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   URLの解析に失敗しました
        ///
        ///URLをご確認ください。
        /// </summary>
        internal static string ERROR_URL {
            get {
                return ResourceManager.GetString("ERROR_URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   印字データ送信に失敗しました。
        ///
        ///プリンタドライバを確認してください
        /// </summary>
        internal static string ERROR_WRITEPORT {
            get {
                return ResourceManager.GetString("ERROR_WRITEPORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンタを選択してください
        /// </summary>
        internal static string MES_SELECT_PRINTER {
            get {
                return ResourceManager.GetString("MES_SELECT_PRINTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   正常に完了しました
        /// </summary>
        internal static string SUCCESS {
            get {
                return ResourceManager.GetString("SUCCESS", resourceCulture);
            }
        }
    }
}
