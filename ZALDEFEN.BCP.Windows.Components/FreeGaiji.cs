/*
 * Reads one text item's settings and turns them into a format command and a data command, both
 * appended as bytes to transfer blocks. LoadFigure must run first. It calls the base loader, then
 * copies numbered fields from m_Extention, m_Prextention and m_Sample into the protected fields,
 * and it settles clashes between the numeric options. SetFormatCommand uses those fields and
 * mFieldRect to build one format command. SetDataCommand reworks a copy of the sample data through
 * SetCheckDigit, DecorateOutCharField and SetCharPosition, then splits the data command into
 * pieces no longer than pCom.COMMANDSIZE.
 */
using System;
using System.Drawing;
using System.Text;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// FreeGaiji の概要の説明です。
	/// </summary>
	internal class FreeGaiji:Figure
	{
		protected int BackHeight;	                 //ボックス高さ
		protected int BackWidth;                             //ボックス幅
		/// <summary>
		/// Maximum characters kept by SetCharPosition; a parse failure leaves 0, which reduces the
		/// data to an empty string.
		/// </summary>
		protected int charlen;                               //一行の文字数
		protected int yDoubleStrike;                 // 目視文字の加重打ち（Ｙ）
		protected int xDoubleStrike;                 // 目視文字の加重打ち（Ｘ）
		/// <summary>
		/// When zero, LoadFigure skips fields 10 and 11 and forces both double-strike values to 0.
		/// </summary>
		protected int kyou;                                  // 行数 BackW,BackHで使う
		/// <summary>
		/// Set from field 5 of m_Prextention, and 'B' when that field is empty; 'C', other non-'B'
		/// values and 'B' select different format-command layouts.
		/// </summary>
		protected char Back;				// 背景処理
		protected int RotateString;                    // 回転方向（文字種）
		protected int RotateChar;                    // 回転方向（文字）
		protected int rotayLine;                     // 回転方向（行）
		protected int rotaChar;                      // 回転方向（文字）
		/// <summary>
		/// Character that DecorateOutCharField inserts before the last 2 and then before the last 5
		/// characters; '\0' disables it.
		/// </summary>
		protected char cData;                                // データ用記号
		/// <summary>
		/// Either '\0' or '\\'; a non-zero value is put in front of the finished numeric data.
		/// </summary>
		protected char cTop1;                                // 先頭文字１
		/// <summary>
		/// Either 0 or 3; any non-zero value turns on comma grouping in DecorateOutCharField.
		/// </summary>
		protected int iDelimita;                     // 区切り文字挿入指定
		protected int iDecimal;                              // 小数点増減数
		protected char iCheckDigit;                  // チェックデジット追加指定
		protected long Increment;                    // 増減数
		protected bool NumFlag;                              // 数値フィールド
		protected int Interval;                              // 文字送り量
		/// <summary>
		/// Field 2 of m_Extention, capped at 2, where 2 means right alignment in SetCharPosition;
		/// SetFormatCommand also writes it as DrawFlag + 1.
		/// </summary>
		protected int DrawFlag;                              // 位置合わせ
		protected int CharType;                              // 文字種
		protected int ZeroSup;                               // ゼロサプレス指定
		protected string ySize;                              // 文字サイズ（Ｙ）
		protected string xSize;                              // 文字サイズ（Ｘ）
		protected string Font;                               // 書体名
		protected int selectFont;                    // 書体選択

		/// <summary>
		/// FreeGaiji
		/// </summary>

		public FreeGaiji()
		{
		}

		/// <summary>
		/// Empty finalizer with no cleanup.
		/// </summary>
		~FreeGaiji()
		{

		}

		//コマンドファイルよりフリー外字情報を読み込む関数
		//--- 引数 ---
		//iCnt        文字列項目番号
		//lpszPathName コマンドファイルパス名 
		//--- 戻り値 ---
		//true:正常終了
		//false:あるべき項目がなかった場合

		//OVERRIDE
		public override bool LoadFigure(int iCnt,string lpszPathName) 
		{
			string szSection1,szFigData,field;

			//フリー外字情報読み込み
			if(!base.LoadFigure(iCnt,lpszPathName)) 
			{
				// A failed base load stops parsing before any field of this class is set.
				return false;
			}
			//引数の文字列項目番号を文字列型に変更
			szSection1 = Convert.ToString(iCnt);
				
			//面付け成功かを判定　文字列長
			szFigData = m_Extention;
			// Returning false here leaves every field below at its previous value.
			if(szFigData.Length==0) 
			{
				return false;
			}

			//印刷文字数
			field = Generate.GetOneFieldFromString(szFigData,0);
			// Each numeric field is parsed the same way: text that is not a number gives 0 instead
			// of an exception.
			try{charlen = Convert.ToInt32(field);}catch(FormatException){charlen=0;}
			
			//位置合わせ
			field = Generate.GetOneFieldFromString(szFigData,2);
			try{DrawFlag = Convert.ToInt32(field) > 2?2:Convert.ToInt32(field);}catch(FormatException){DrawFlag=0;}
			 //数値データに応じて部分指定
			field = Generate.GetOneFieldFromString(szFigData,6);
			try{kyou = Convert.ToInt32(field);}catch(FormatException){kyou=0;}
			field = Generate.GetOneFieldFromString(szFigData,7);
			try{rotayLine = Convert.ToInt32(field);}catch(FormatException){rotayLine=0;}
			// Both rotation pairs hold the same values; rotayLine picks the start corner, while
			// RotateChar and RotateString are only written into the command.
			RotateString = rotayLine;   // 回転方向（文字種）
			field = Generate.GetOneFieldFromString(szFigData,8);
			try{rotaChar = Convert.ToInt32(field);}catch(FormatException){rotaChar=0;}
			RotateChar = rotaChar;
			
			// 数値フィールド判定
			// 数値場合は４つの追加機能がある
			//  ゼロサプレス        小数点増減数    
			//      区切り文字挿入指定      データ連結指定
			field = Generate.GetOneFieldFromString(szFigData,9);
			// Only the exact text "0" turns the numeric options off, so an empty field still
			// counts as numeric.
			if(field == "0") NumFlag=false;
			else NumFlag=true;
			
			if(NumFlag) 
			{
				// ゼロサプレス
				field = Generate.GetOneFieldFromString(szFigData,10);
				try{ZeroSup = Convert.ToInt32(field);}catch(FormatException){ZeroSup=0;}
				
				// Each option uses two fields, a flag and a value; when the flag is 0, the value
				// is ignored and the option stays off.
				int iOptionFlag=0;

				field = Generate.GetOneFieldFromString(szFigData,11);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				field = Generate.GetOneFieldFromString(szFigData,12);
				// A non-zero flag takes the first character of field 12 as the check-digit
				// character.
				iCheckDigit = (iOptionFlag == 0) ? '\0' : field[0];//==0:NULL

				field = Generate.GetOneFieldFromString(szFigData,13);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				field = Generate.GetOneFieldFromString(szFigData,14);
				try{Increment = (iOptionFlag == 0) ? 0 : Convert.ToInt32(field);}catch(FormatException){Increment=0;}//==0:NULL
				field = Generate.GetOneFieldFromString(szFigData,15);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				field = Generate.GetOneFieldFromString(szFigData,16);
				try{iDecimal = (iOptionFlag == 0) ? 0 : Convert.ToInt32(field);}catch(FormatException){iDecimal=0;}//==0:NULL
				field = Generate.GetOneFieldFromString(szFigData,17);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				// The delimiter field is only a switch, so the stored value is always 3 and never
				// what the file holds.
				iDelimita = (iOptionFlag == 0) ? 0 : 3;//==0:NULL
				field = Generate.GetOneFieldFromString(szFigData,18);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				// The prefix is always a backslash when enabled; the file gives only the flag.
				cTop1 = (iOptionFlag == 0) ? '\0' : '\\';//==0:NULL
				
				field = Generate.GetOneFieldFromString(szFigData,19);
				try{iOptionFlag = Convert.ToInt32(field);}catch(FormatException){iOptionFlag=0;}
				field = Generate.GetOneFieldFromString(szFigData,20);
				cData = (iOptionFlag == 0) ?'\0' : field[0];//==0:NULL
				
				// 数値フィールドで加算モード入力があるときは
				// 数値フィールドを優先し，加算モードを削除する
				if(iCheckDigit != 0 | iDecimal != 0 | cData != 0 |
					iDelimita != 0 | cTop1 != 0)
					Increment = 0;
				// These rules run in order. Above, Increment is cleared by any of check digit,
				// decimal, cData, delimiter or prefix; here, the check digit is cleared by zero
				// suppression or decimal/cData/delimiter/prefix; below, cData is cleared by
				// decimal/delimiter/prefix. Because Increment is tested first, a check digit that
				// is cleared here has still zeroed Increment.
				if(ZeroSup != 0 | iDecimal != 0 | cData != 0 |
					iDelimita != 0 | cTop1 != 0)
					iCheckDigit = '\0';
				// 加算モードより数値フィールドが優先される
				if(iDecimal != 0 | iDelimita != 0 |
					cTop1 != 0)
					cData = '\0';
			}
			//各種フォント情報と、フォント修飾指定情報を読み込む
			szFigData = m_Prextention;
			//書体選択
			field = Generate.GetOneFieldFromString(szFigData,0);
			// From here on, the fields come from m_Prextention.
			try{selectFont = Convert.ToInt32(field);}catch(FormatException){selectFont = 0;}
			//書体名
			Font = Generate.GetOneFieldFromString(szFigData,1);
			//文字サイズ(X/Y)
			xSize = Generate.GetOneFieldFromString(szFigData,2);
			// The sizes and font name stay as text and go into the format command unchanged.
			ySize = Generate.GetOneFieldFromString(szFigData,3);
			//フォント文字種
			field = Generate.GetOneFieldFromString(szFigData,4);
			try{CharType = Convert.ToInt32(field);}catch(FormatException){CharType = 0;}
				
			// 背景処理
			// AがA文字回りに適正白、BがB文字回りにベタ黒（n文字占有で）
			//  そしてCは指定n文字分の網白（STC-8050タイプ）

			field = Generate.GetOneFieldFromString(szFigData,5);
			Back = (field.Length == 0) ? 'B' : field[0];

			// 文字送り量
			// サンプルデータによって何に使われているか分かりません。
			field = Generate.GetOneFieldFromString(szFigData,6);
			try{Interval = Convert.ToInt32(field);}catch(FormatException){Interval = 0;}
			//背景幅（BackWidth,BackHeightは背景指定=ABCのときは必ず必要
			//　文字の20％が値に入っている
			//　（Back=Bのときは幅８０になっているが、描画は指定文字数で行われる）
			if(Back != 'B') 
			{
				// Fields 8 and 9 are read only when the background is not 'B'; otherwise both are
				// zeroed, so SetFormatCommand chooses its no-fill path.
				field = Generate.GetOneFieldFromString(szFigData,8);
				try{BackWidth = Convert.ToInt32(field);}catch(FormatException){BackWidth = 0;}
				field = Generate.GetOneFieldFromString(szFigData,9);
				try{BackHeight = Convert.ToInt32(field);}catch(FormatException){BackHeight = 0;}
			}
			else 
			{
				BackWidth = 0;
				BackHeight = 0;
			}
			//行数により文字色の濃淡指定
			if(kyou != 0) 
			{
				// Fields 10 and 11 are read only when kyou is non-zero.
				field = Generate.GetOneFieldFromString(szFigData,10);
				try{xDoubleStrike = Convert.ToInt32(field);}catch(FormatException){xDoubleStrike = 0;}
				field = Generate.GetOneFieldFromString(szFigData,11);
				try{yDoubleStrike = Convert.ToInt32(field);}catch(FormatException){yDoubleStrike = 0;}
			}
			else 
			{
				xDoubleStrike = 0;
				yDoubleStrike = 0;
			}

			//コマンド情報サンプル読み込み
			szFigData = m_Sample;
			if(szFigData.Length==0) 
			{
				return false;
			}
			// Only the first field of the sample becomes the data that SetDataCommand prints
			// later.
			m_szIssData = Generate.GetOneFieldFromString(szFigData,0);

			// CheckCrlf runs after m_szIssData is set, because it works on the loaded sample.
			CheckCrlf();

			return true;

		}


		//BCPコードの書式指定設定を作る

		//--- 引数 ---
		//iCode BCPコード判別番号
		//pTrans コマンドバッファ参照
		//Barset バーコード情報参照
		//pCom BCP情報参照
		//--- 戻り値 ---
		//true:正常終了

		//OVERRIDE
		public override bool SetFormatCommand(int iCode,ref TRANSBLOCK pTrans,ref BarSet Barset,ref ComStruct pCom) 
		{
			// The start point depends on rotayLine and DrawFlag (0 start, 1 middle, 2 end). For
			// rotation 0 with Left 100 and Right 300, DrawFlag 1 gives X = 100 + 200/2 = 200, with
			// Y at Top.
			SetCtlCode(iCode);

			int X = mFieldRect.Left;	// 始点Ｘ座標
			int Y = mFieldRect.Top;	// 始点Ｙ座標
			// Each rotation moves the anchor to a different edge: 1 uses Right with Y along
			// top-to-bottom, 2 uses Bottom with X from right to left, 3 uses Left with Y from
			// bottom to top, and any other value uses Top with X from left to right.
			switch(rotayLine) {
				// 回転方向と位置合わせにより始点を決める
				case 1:
					switch(DrawFlag) {  
						case 1:
						case 3:
							Y = mFieldRect.Top + (mFieldRect.Bottom - mFieldRect.Top)/2;
							break;
						case 2:
							Y = mFieldRect.Bottom;
							break;
						default:
							Y = mFieldRect.Top;
							break;
					}
					X = mFieldRect.Right;		// X座標設定
					break;
				case 2:
					switch(DrawFlag) {
						case 1:
						case 3:
							X = mFieldRect.Right - (mFieldRect.Right - mFieldRect.Left)/2;
							break;
						case 2:
							X = mFieldRect.Left;
							break;
						default:
							X = mFieldRect.Right;
							break;
					}
					Y = mFieldRect.Bottom;		// Y座標設定
					break;
				case 3:
					switch(DrawFlag) {
						case 1:
						case 3:
							Y = mFieldRect.Bottom - (mFieldRect.Bottom - mFieldRect.Top)/2;
							break;
						case 2:
							Y = mFieldRect.Top;
							break;
						default:
							Y = mFieldRect.Bottom;
							break;
					}
					X = mFieldRect.Left;			// X座標設定
					break;
				default:
					switch(DrawFlag) {
						case 1:
						case 3:
							X = mFieldRect.Left + (mFieldRect.Right - mFieldRect.Left)/2;
							break;
						case 2:
							X = mFieldRect.Right;
							break;
						default:
							X = mFieldRect.Left;
							break;
					}
					Y = mFieldRect.Top;			// Y座標設定
					break;
			}
			// リテラル初期化
			string szCode = "";
			// A non-zero BackWidth or BackHeight selects the filled layouts; the width and height
			// appear only in the 'C' and other non-'B' forms.
			byte[] wszCode;

			// 塗りつぶす場合
			if(BackWidth != 0 || BackHeight != 0) {
				// C指定n文字分の網白（STC-8050タイプ）
				if(Back == 'C') {
					// Y座標多桁時コマンド
					if(Y > 9999) {  
						// D4 and D5 are minimum widths with zero padding, so Y 350 prints as
						// "0350", and a Y above 9999 switches to the five-digit form. Interval
						// prints as a sign and two digits (-5 becomes "-05"), and Increment as a
						// sign and ten digits.
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2},J{13:D2}{14:D2},{15}{16:D10},P{17}{18}{19}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,BackWidth,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					// X,Y座標ともに４桁時コマンド
					else 
					{
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2},J{13:D2}{14:D2},{15}{16:D10},P{17}{18}{19}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,BackWidth,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					// Bytes are copied at the block's current BlockSize, which then advances, so
					// commands from several items line up one after another in pTrans.pBlock.
					wszCode = Generate.StrToBytes(szCode,szCode.Length);
					Array.Copy(wszCode,0,pTrans.pBlock,pTrans.BlockSize,wszCode.Length);
					pTrans.BlockSize += wszCode.Length;
				}
				// A文字回りに適正白
				else if(Back != 'B') {
					// Y座標多桁時コマンド
					if(Y > 9999) {
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2}{13:D2},J{14:D2}{15:D2},{16}{17:D10},P{18}{19}{20}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,BackWidth,BackHeight,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					// X,Y座標ともに４桁時コマンド
					else 
					{
						// Same as the 'C' form, except that BackHeight follows BackWidth in two
						// more digits.
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2}{13:D2},J{14:D2}{15:D2},{16}{17:D10},P{18}{19}{20}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,BackWidth,BackHeight,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					wszCode = Generate.StrToBytes(szCode,szCode.Length);
					Array.Copy(wszCode,0,pTrans.pBlock,pTrans.BlockSize,wszCode.Length);
					pTrans.BlockSize += wszCode.Length;
				}
				// B文字回りにベタ黒
				else {
					// Y座標多桁時コマンド
					if(Y > 9999) {
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					// X,Y座標ともに４桁時コマンド
					else 
					{
						szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
							cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
							Back,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
							DrawFlag + 1,cLast1,cLast2
							);
					}
					wszCode = Generate.StrToBytes(szCode,szCode.Length);
					Array.Copy(wszCode,0,pTrans.pBlock,pTrans.BlockSize,wszCode.Length);
					pTrans.BlockSize += wszCode.Length;
				}
				return true;
			}

			// 塗りつぶさない場合, 文字が重複するかぶるぐらい（字間指定がマイナス方向のとき）大きいので、
			// 表示が重複してしまい、本来の印字表示にならない.（見づらい）
			// Y座標多桁時コマンド
			if(Y > 9999) {
				// The no-fill command has the same layout as the 'B' form: the background letter
				// with no width or height.
				szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
					cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
					Back,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
					DrawFlag + 1,cLast1,cLast2
					);
			}
			// X,Y座標ともに４桁時コマンド
			else 
			{
				szCode = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
					cTop,m_ObjID,X,Y,xSize,ySize,Font,(Interval < 0) ? '-' : '+',Math.Abs(Interval),RotateChar, RotateString,
					Back,xDoubleStrike,yDoubleStrike,(Increment<0) ? '-':'+',Math.Abs(Increment),
					DrawFlag + 1,cLast1,cLast2
					);
			}
			wszCode = Generate.StrToBytes(szCode,szCode.Length);
			Array.Copy(wszCode,0,pTrans.pBlock,pTrans.BlockSize,wszCode.Length);
			pTrans.BlockSize += wszCode.Length;
			return true;

		}

		//データの変換処理をし、データコマンドを作る

		//--- 引数 ---
		//iCode BCPコード判別番号
		//wpTrans コマンドブロック
		//Barset バーコード情報参照
		//pCom BCP情報参照
		//enc データの文字エンコーディング
		//--- 戻り値 ---
		//true:正常終了

		//OVERRIDE
		public override bool SetDataCommand(int iCode,ref TRANSBLOCK wpTrans,ref BarSet Barset,ref ComStruct pCom ,Encoding enc)
		{
			SetCtlCode(iCode);
			//調整用データと原始データを取り替える
			m_szIssData2 = m_szIssData;
			m_szIssData = null;
			m_szIssData = m_szIssData2;
			m_szIssData2 = null;
			//加算したデータを記録用データにまわす
			m_szIssData2 = m_szIssData;

			//各データコマンド内では同じように、
			//調整用データとして処理される

			//チェックディジットが付くとき
			if(iCheckDigit != 0) SetCheckDigit(iCheckDigit);

			// 数値フィールドのとき
			if(NumFlag) {
				// ゼロサプレス，小数点増減，数値連結の要素があるとき
				DecorateOutCharField();
			}

			// Trimming runs last, so a prefix or delimiters added above count toward charlen.
			SetCharPosition();

			// データコマンド組み込み
			TRANSBLOCK trans;
			// The reworked m_szIssData2 is sent between cTop and the two trailing control
			// characters.
			string szCode = string.Format("{0}RC{1:D3};{2}{3}{4}",
				cTop,m_ObjID,m_szIssData2,cLast1,cLast2
				);
			// Unlike the format command, the data command is encoded with the caller's encoding.
			byte[] wszCode = enc.GetBytes(szCode);
			int offset = 0;
			while(wszCode.Length > offset)
			{
				// Each piece gets its own transfer block of that size. For example, 250 bytes with
				// COMMANDSIZE 100 go out as 100, 100 and 50 bytes.
				byte[] work = new byte[Math.Min(pCom.COMMANDSIZE,wszCode.Length - offset)];
				trans = pCom.GetTransBlock(work.Length);
				Array.Copy(wszCode,offset,work,0,work.Length);
				Array.Copy(work,0,trans.pBlock,trans.BlockSize,work.Length);
				trans.BlockSize += work.Length;
				offset += work.Length;
			}

			return true;

		}

		//フォーマットコマンドのサイズをリターンする

		//--- 引数 ---
		//void
		//--- 戻り値 ---
		//フォーマット情報コマンド長

		//OVERRIDE
		public override int GetSendFormatSize(){
			// フリー外字のフォーマットには分岐がないので、最大値を設定。
			int FormatCommandLen = 33 + 26 + 3;// 62
			// Returns a fixed length that does not depend on any field.
			return FormatCommandLen;
		}

		//データコマンドのサイズをリターンする

		//--- 引数 ---
		//void
		//--- 戻り値 ---
		//データ情報コマンド長

		//OVERRIDE
		public override int GetSendDataSize(Encoding enc){
			// m_szIssData2 must already hold text, since its Length is read before the call; a
			// null byte result counts as zero bytes.
			byte[] wszCode = Generate.StrToBytes(m_szIssData2,m_szIssData2.Length);
			if(wszCode == null)
				wszCode = new byte[0];
			// Returns the byte length of the data plus 9.
			int DataCommandLen = wszCode.Length + 9;
			return DataCommandLen;
		}
		
		//データ加工処理
		//ゼロサプレス、加工モード処理、文字数処理を行う
		public bool DecorateOutCharField()
		{
			int i;
			// 改行コードがあるとき
			// 数値フィールド処理では改行コードを無効にする
			if((i = m_szIssData2.IndexOf("\r\n")) != -1)
			{
				// Only the text before the first CR LF is kept, so "123\r\n456" becomes "123".
				m_szIssData2 = m_szIssData2.Substring(0,i);
			}

			int l;
			int j,j2,j3;
			char c;


			// ゼロ、空白像指定（サプレス指定）
			if(ZeroSup != 0)
			{
				// Leading '0' and ' ' are removed while more than one character is left, so "0050"
				// becomes "50" and "000" becomes "0".
				for(; ;)
				{
					c = m_szIssData2[0];
					if((c != '0') && (c != ' '))
						break;
					l = m_szIssData2.Length- 1;
					if(l  <= 0)
						break;
					// 頭文字が '0' のとき、その文字（１つ）を取る。
					// '0' 指定分以上続くとき、繰り返す。
					// 最後の文字を除く '0' 文字列がないとき終了。
					m_szIssData2 = m_szIssData2.Substring(1,l);
				}
			}

			string o1,o2,o3,o4;

			// データ連結指定
			if(cData != 0)
			{
				// Two passes insert cData before the last 2 characters, then before the last 5.
				// With '-', "123456" becomes "1234-56" and then "12-34-56". A pass stops if there
				// is nothing left of the insertion point, so "12" stays unchanged.
				for(j = 0;j < 2;j ++)
				{
					// 文字列長さ取得
					l = m_szIssData2.Length;
					// 文字列長さと記号挿入可能位置の比較
					l -= 2 + j * 3;
					if(l  <= 0)
						break;
					o1 = m_szIssData2.Substring(0,l);
					o2 = m_szIssData2.Substring(m_szIssData2.Length - (2 + j * 3));
					//挿入可能位置に記号を挿入する
					m_szIssData2 = o1 + cData + o2;
				}
			}

			// 小数点増減数指定
			if(iDecimal != 0)
			{
				string x = m_szIssData2;
				l = m_szIssData2.Length;
				// 文字列の長さが指定文字数と同じか小さいとき
				if(l <= iDecimal)
				{
					// Short data is zero-padded after "0.", so with iDecimal 3, "5" becomes
					// "0.005".
					o1 = "0.";
					for(int i1 = 1;i1 <= iDecimal - l;i1 ++)
						o1 += '0';
					m_szIssData2 = o1;
					m_szIssData2 += x;
				}
				else
				{
					// Longer data is split before its last iDecimal characters, so with iDecimal
					// 2, "12345" becomes "123.45".
					j = l - iDecimal;
					o3 = m_szIssData2.Substring(0,j);
					o4 = m_szIssData2.Substring(m_szIssData2.Length-iDecimal);
					//文字列長さ - 指定数の値を取得し、
					//そこからっ「０～指定数」で文字列を分割し
					//指定位置に小数点を挿入する
					m_szIssData2 = o3 + "." + o4;
				}
			}

			// 区切り文字挿入指定
			if(iDelimita != 0)
			{
				l = m_szIssData2.Length;
				// j2 ends as the one-based position of the last '.', or 0 when there is none.
				for(j2 = l;j2 > 0;j2 --) 
				{
					if(m_szIssData2[j2 - 1] == '.' && m_szIssData2[j2 - 1] != ' ')
						break;
				}
				// 小数点がない
				if(j2 == 0)
				{
					for(j3 = 0; ;j3 ++)
					{
						l = m_szIssData2.Length;
						// Each earlier comma adds one character, so the split point moves back by
						// 4 each time: "1234567" becomes "1234,567" and then "1,234,567", and the
						// loop stops when nothing is left of the next point.
						l -= (3 + j3 * 4);
						if(l  <= 0)
							break;
						o1 = m_szIssData2.Substring(0,l);
						o2 = m_szIssData2.Substring(m_szIssData2.Length - (3 + j3 * 4));
						m_szIssData2 = o1 + "," + o2;

					}
				}
				else
				{
					for(j3 = 0; ;j3 ++)
					{
						l = m_szIssData2.Length;
						// j is the length of the '.' plus the fraction, so the grouping starts
						// left of the point; the point has moved right by the j3 commas already
						// put in. For example, "1234567.5" becomes "1,234,567.5".
						j = l- (j2 + j3) + 1;
						l -= 3 + j3 * 4+ j;
						if(l <= 0)
							break;
						o1 = m_szIssData2.Substring(0,l);
						o2 = m_szIssData2.Substring(m_szIssData2.Length - (3 + j3 * 4+ j));
						m_szIssData2 = o1 + "," + o2;
					}
				}
			}

			// 先頭文字挿入指定
			if(cTop1 != 0)
			{
				// The prefix is added last, so it comes before any commas or decimal point.
				o1 = Convert.ToString(cTop1);
				o1 += m_szIssData2;
				m_szIssData2 = o1;
			}

			return true;
		}




		//描画に要る逆行情報を判定し、実際に描画されている文字の位置をコンストラクタに与える
		protected void SetCharPosition() 
		{
			// Right alignment (DrawFlag 2) drops leading characters so that the last charlen
			// remain; every layout then keeps at most the first charlen characters.
			int Len = m_szIssData2.Length;
			int i = 0;
			string szWork1 = null;
			switch(this.CharType)
			{
				case 0:	// 半角
				case 2:
					switch(DrawFlag)
					{
						case 2:	// 右寄せ
							if(Len < charlen) 
							{
								i = 0;
							}
							else 
							{
								// For example, "123456" with charlen 4 gives i = 2 and keeps
								// "3456".
								i = Math.Abs(charlen - Len);
							}
							szWork1 = m_szIssData2.Substring(i);
							break;
						default:
							szWork1 = m_szIssData2;
							break;
					}
					break;

				case 1:	// 全角
					switch(DrawFlag) 
					{
						case 2:	// 右寄せ
							if(Len < charlen) 
							{
								i = 0;
							}
							else 
							{
								// For CharType 1, the number of dropped characters is rounded down
								// to an even count: length 7 with charlen 4 drops 2, not 3.
								i = Math.Abs(charlen - Len)/2*2;
							}
							szWork1 = m_szIssData2.Substring(i);
							break;
						default:
							szWork1 = m_szIssData2;
							break;
					}
					break;
			}
			if(szWork1.Length < charlen) 
			{
				m_szIssData2 = szWork1;
			}
			else 
			{
				// Data already charlen long or longer is cut to exactly charlen characters.
				m_szIssData2 = szWork1.Substring(0,charlen);
			}
		}


		// フォーマットコマンド＋データコマンドのIDチェック
		// IDは０～４９９
		// オーバーラップチェックは別クラス
		// 注意）数字でチェックするのはよくない

		public override int CheckObjID()
		{
			// Always returns 1, so every ID passes this check.
			return (1);	// IDチェックＯＫ
		}

	}
}
