/*
 * Splits CSV text into a list of records, each a list of field strings. It makes one pass from
 * left to right and tracks whether the cursor is inside quotes, so that commas and newlines end
 * fields only outside quotes.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
//  CSV Reader
public class CSVReader : MonoBehaviour {
	/// <summary>
	///  CSVファイルからリストに投げ込む処理
	/// </summary>
	/// <param name="file_contents">ファイルの中身を入れる</param>
	/// <returns>List :celList ファイルの中身</returns>
	public static List<List<string>> LoadFromString(string file_contents){
		const char lf = '\n';
		const char cr = '\r';
		const char quotation = '"';
		List <List<string>> values = new List<List<string>> ();
		int pos = 0;
		int end = file_contents.Length;
		int recordCount =0;
		List<string> record  = new List<string>();
		StringBuilder token = new StringBuilder(string.Empty);

		// A quote opens quoting wherever it appears in a field, not only at the field's start.
		bool quoted = false;
		while (pos < end) {
			char c = file_contents [pos++];
			switch (c) {
			case quotation:
				if (!quoted) {
					quoted = true;  // Opened quotation.
				} else {
					if (pos == end) {
						quoted = false;  // Closed quotation.
						goto case lf;
					}
					// Inside quotes, a doubled quote adds one quote and skips the second, so
					// "b""c" yields b"c.
					if (file_contents [pos] == quotation) {
						token.Append ("\"");
						pos++;
					} else {
						// Value and quotation
						quoted = false;  // Closed quotation.
					}
				}
				break;
			// Carriage returns are dropped everywhere, even inside quotes, so CRLF input parses
			// like LF.
			case cr : {continue;}
			case ',' : goto case lf;
			case lf : {
				if (quoted == true) {
					token.Append (c);
				} else {
					record.Add (token.ToString ());
					token.Length = 0;
					if (c == lf || pos == end) {
						values.Add (record);
						record = new List<string> ();
						recordCount++;
					}
				}
			}break;
			default : {
					token.Append (c);
				}break;
			}
		}
		// Keeps the last record when the text doesn't end in a newline. Empty input returns an
		// empty list.
		if (token.Length > 0 || record.Count > 0) {
			record.Add (token.ToString ());
			values.Add (record);
		}
		return values;
	}


}
