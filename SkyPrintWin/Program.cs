/*
 * Parses the launch URL from the first argument into the shared URLData instance, then starts the
 * WinForms message loop on FormMain.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SkyPrintWin
{
    static class Program
    {

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //引数にURLがはいっているか解析
            if (args.Length > 0)
            {
                URLData.getInstance(args.First());
            }
            else
            {
                // An empty string makes Uri parsing fail, so the instance still exists, with
                // parseResult false.
                URLData.getInstance(string.Empty);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
