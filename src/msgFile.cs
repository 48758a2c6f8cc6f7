/// <summary>
/// Returns the fixed list of short codes for a message-file group; any unmatched value falls to the
/// fifteen-code list shared with AfterTitle.
/// </summary>
public static class msgFile {
	public static string[] GetList( eMsgFile file ) {
		switch( file ) {
			case eMsgFile.InApp:
				return new string[] { "APP" };	

			case eMsgFile.BeforeTitle:
				return new string[] { "ERR", "SYSTEM", "TIP" };

			default:
			case eMsgFile.AfterTitle:
				return new string[] { 	
					"ACH", 
					"BTL",
					"CHA",
					"CLS",
					"GAC",
					"ITM",
					"LND",
					"MIS",
					"MIT",
					"MON", 	
					"OBJ",
					"QST",
					"SKL", 
					"TUT",
					"LVL"				
				};
		}
	}
}
