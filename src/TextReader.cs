/*
 * Reads a whole file, runs it through NetworkUtil.DecodeFile and keeps the decoded contents as
 * text; Exist reports whether that worked. Any exception, including a missing file, leaves text
 * null instead of propagating.
 */
using System.IO;

using UnityEngine;

public class TextReader
{
	public string text;

	public TextReader(string fullpath, string path){
		this.text = null;
		if(fullpath != null)
		{
			FileInfo file = new FileInfo( fullpath );

			// FileInfo.Length throws for a missing file, and that exception is caught below.
			try{
				byte[] bytes = new byte[ (int)file.Length ];
				using(FileStream fs = file.OpenRead()) {
					fs.Read(bytes, 0, (int)file.Length);
					byte[] data = NetworkUtil.DecodeFile(bytes, false, 32);

					using(System.IO.Stream stream = new MemoryStream(data)) {
						// StreamReader detects a byte order mark and otherwise decodes as UTF-8.
						using(StreamReader reader = new StreamReader(stream)) {
							this.text = reader.ReadToEnd();
						}
					}
				}
			}catch{
				this.text = null;
			}
		}
	}

	public bool Exist() {
		if(this.text != null) {
			return true;
		}

		return false;
	}
}
