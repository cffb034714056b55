using System.Collections.Generic;
using System.Text;
using System;
using CymeNia.Logging;
using CymeNia.UDF;
using Sharpen;

using static PE.BarcodeLibrary.Encoders.Linear.Encoders.Code93Encoder;
using PE.BarcodeLibrary.Encoders.Barcodemodel;

namespace PE.BarcodeLibrary.Encoders.Linear.Encoders
{
    /// <summary>
    /// Handles the encoding of the Linear Code93 FullAscii Barcode.
    /// </summary>
    public class Code93FullAsciiEncoder : LinearEncoder
    {
        /// <summary>
        /// List of String.
        /// </summary>
        public static string[] ASCII;
        /// <summary>
        /// IDictionary with key as Regular Expression and value with max allowed length.
        /// </summary>
        public static IDictionary<string, int?> CHARSET;
        /// <summary>
        /// Initializes the static members of the <see cref="Code93FullAsciiEncoder"/> class.
        /// </summary>
        static Code93FullAsciiEncoder()
        {
            CHARSET = new Dictionary<string, int?>();
            // No length limit is given; the pattern allows only characters 0 to 127, which keeps
            // every character inside the ASCII table.
            CHARSET.Add(@"^[\x00-\x7F]+$", null);
            // Entry N is the Code 93 full-ASCII substitute for character code N, so the list must
            // keep exactly 128 entries in code order; a one-character entry is sent as itself.
            var value = "%U,$A,$B,$C,$D,$E,$F,$G,$H,$I,$J,$K,$L,$M,$N,$O,$P,$Q,$R,$S,$T,$U,$V,$W,$X,$Y,$Z,%A,%B,%C,%D,%E, ,/A,/B,/C,$,%,/F,/G,/H,/I,/J,+,/L,-,.,/,0,1,2,3,4,5,6,7,8,9,/Z,%F,%G,%H,%I,%J,%V,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z,%K,%L,%M,%N,%O,%W,+A,+B,+C,+D,+E,+F,+G,+H,+I,+J,+K,+L,+M,+N,+O,+P,+Q,+R,+S,+T,+U,+V,+W,+X,+Y,+Z,%P,%Q,%R,%S,%T,%X,%Y,%Z";
            ASCII = value.Split(',');
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Code93FullAsciiEncoder"/> class.
        /// </summary>
        public Code93FullAsciiEncoder()
            : base(CheckDigitAlgorithm.BIMOD47, Arrays.AsList(CheckDigitAlgorithm.BIMOD47), CHARSET)
        { }
        /// <summary>
        /// Encodes the Code93 barcode. This method do not support optional check digit.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="handle">The handle.</param>
        /// <returns></returns>
        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in input)
            {
                // Validation against CHARSET is what keeps this index below 128; a character above
                // 127 would throw here.
                var asc = (int)ch;
                var c = ASCII[asc];
                if (c.Length == 2)
                {
                    // Two-character entries have their shift sign replaced by control codes 11 to
                    // 14, which the Code 93 segment encoding handles as the shift characters.
                    switch (c[0])
                    {
                        case '$':
                            c = ((char)11) + c[1].ToString();
                            break;
                        case '%':
                            c = ((char)12) + c[1].ToString();
                            break;
                        case '/':
                            c = ((char)13) + c[1].ToString();
                            break;
                        case '+':
                            c = ((char)14) + c[1].ToString();
                            break;
                    }
                   
                }
                sb.Append(c);
            }
            var data = sb.ToString();
            string result = string.Empty;
            if (handle != null)
            {
                try
                {
                    // The check characters are worked out on the shifted data, not on the raw
                    // input, and are appended before the segments are built.
                    data = (data + (result = handle(data)));
                }
                catch (Exception exp)
                {
                    // If the check digit handler fails, the error is logged and encoding goes on
                    // with no check characters and an empty result.
                    ProxyLogger.Instance.Error(this.GetType(), exp, string.Empty,  "Encode");
                }
            }
            var segments = EncodeSegments(data);
            return new LinearBarcodeModel(BarcodeType.Code93FullASCII, segments, input, result);
        }
    }

}
