/*
 * Encodes Code 39 Full ASCII. Each input character, by its character code, is replaced with one or
 * two plain Code 39 characters from the ASCII table. The optional check character is computed on
 * that expanded text, and the result goes to Code39Encoder.CreateSegments. The human-readable text
 * is the original input with escape sequences removed, not the expanded form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.Logging;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    public class Code39FullAsciiEncoder : LinearEncoder
    {
		public static string[] ASCII;
		public static IDictionary<string, int?> CHARSET;
		
		static Code39FullAsciiEncoder()
		{
			string sb = "%U,$A,$B,$C,$D,$E,$F,$G,$H,$I" + 
			             ",$J,$K,$L,$M,$N,$O,$P,$Q,$R,$S" + 
			             ",$T,$U,$V,$W,$X,$Y,$Z,%A,%B,%C"+ 
			             ",%D,%E, ,/A,/B,/C,/D,/E,/F,/G"+ 
			             ",/H,/I,/J,/K,/L,-,.,/O,0,1,2,"+ 
			             "3,4,5,6,7,8,9,/Z,%F,%G,%H,%I,"+ 
			             "%J,%V,A,B,C,D,E,F,G,H,I,J,K"+ 
			             ",L,M,N,O,P,Q,R,S,T,U,V,W,X,"+ 
			             "Y,Z,%K,%L,%M,%N,%O,%W,+A,+B" + 
			             ",+C,+D,+E,+F,+G,+H,+I,+J,+K" + 
			             ",+L,+M,+N,+O,+P,+Q,+R,+S,+T" + 
			             ",+U,+V,+W,+X,+Y,+Z,%P,%Q,%R" + 
			             ",%S,%T,%X,%Y,%Z";
			// Split on commas; the entry at position 32 is a single space, which keeps the space
			// character mapped to itself.
			ASCII = sb.Split(",");
			CHARSET = new Dictionary<string, int?>();
			CHARSET.Add("^[\\x00-\\x7F]+$", null);
		}

		public Code39FullAsciiEncoder() : base(CheckDigitAlgorithm.None, 
                                                Arrays.AsList(CheckDigitAlgorithm.None, CheckDigitAlgorithm.MOD43), CHARSET)
        {			
		}

		internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
		    var sb = new StringBuilder();

			foreach (char c in input)
            {
                // The character code is used directly as the index. For example, 'a' (code 97)
                // becomes "+A", while 'A' (code 65) stays "A".
                var character = (int) c;
			    sb.Append(ASCII[character]);
			}

            var sampleToUpper = sb.ToString();

			var checkChar = string.Empty;
            // The check character covers the shift pairs as well as the plain characters. If the
            // handle throws, it is logged and left out.
            if(handle is not null){
                try{
			        sampleToUpper += (checkChar = handle(sampleToUpper));
                }catch(Exception ex){
                    ProxyLogger.Instance.Error(this.GetType(), ex, string.Empty, "Encode");
                }
            }            

            IList<Segment> segments = Code39Encoder.CreateSegments(sampleToUpper);
			
			
			return new LinearBarcodeModel(BarcodeType.Code39FullASCII, segments, 
							                BarcodeUtil.RemoveEscapeSequences(input), checkChar);
		}
    }
}
