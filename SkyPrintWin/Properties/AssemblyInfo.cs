// log4net の設定はアプリケーション構成ファイル (SkyPrintWin.exe.config) から読む
[assembly: log4net.Config.XmlConfigurator()]
