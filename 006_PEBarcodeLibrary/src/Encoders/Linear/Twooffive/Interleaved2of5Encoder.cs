/*
 * Validates and encodes Interleaved 2 of 5. Validate rejects empty text, strips escape sequences
 * and runs Extractor. It then requires the extracted text to be non-empty and digits only, but
 * returns the unextracted string, so Encode runs Extractor again on it. Encode appends the check
 * digit if a handle is given (MOD10 is the default), requires an even total length and builds
 * segments with Family2of5. When the extractor reports bearers, it adds a quiet zone at each end
 * and then records the bearer setting on the model.
 */
using System;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using Sharpen;

using CymeNia.Logging;

namespace PE.BarcodeLibrary.Encoders.Linear.Twooffive
{
	/// <summary>
	/// Encoder of Interleaved 2 of 5 barcode symbology
	/// </summary>
	public class Interleaved2of5Encoder : LinearEncoder
    {
		public static IDictionary<string, int?> CHARSET;

		static Interleaved2of5Encoder()
		{
			CHARSET = new Dictionary<string, int?>();
			// Digits only, with no length limit; the even-length rule is enforced later in Encode.
			CHARSET.Add("^\\d+$", null);
		}
		
		public Interleaved2of5Encoder() : base(CheckDigitAlgorithm.MOD10, 
                                                Arrays.AsList(CheckDigitAlgorithm.MOD10, CheckDigitAlgorithm.None), 
                                                CHARSET) 
                                                
        {
			
		}

		/// <summary>
		/// This override does not call the base Validate. It repeats the same OR-accumulated length
		/// logic against the extracted text.
		/// </summary>
		internal override string Validate(string inputValue)
		{
			string input = inputValue;
			
			if ("".Equals(input))
			{
                throw new System.ArgumentException("input is null or empty");
            }
			
			// remove flags for check digit calc mode
			input = BarcodeUtil.RemoveEscapeSequences(input);
			
			string extractedInput = new Extractor().Extract(input);
			
			if ("".Equals(extractedInput))
			{
                throw new System.ArgumentException("extractedInput is null or empty");
            }
			
			bool lengthChecked = false;

			foreach (KeyValuePair<string, int?> entry in CHARSET.EntrySet())
			{
				lengthChecked |= (entry.Value == null || entry.Value == extractedInput.Length);

				if (lengthChecked && extractedInput.Matches(entry.Key))
				{
					// This returns the escape-stripped input, not extractedInput; Encode depends
					// on re-extracting it.
					return input;
				}
			}
			
			if (lengthChecked)
            {
                throw new System.ArgumentException("input contains invalid symbol");
            }
            else
            {
                throw new System.ArgumentException("input contains invalid length");
            }
		}

		internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
		{
			var extractor = new Extractor();
			input = extractor.Extract(input);
			var checkChar = string.Empty;
			var humanReadableInput = input;

            if (algorithm is not null)
            {
                try{
			        input += (checkChar = algorithm(input));
                }catch(Exception ex){
                    ProxyLogger.Instance.Error(this.GetType(), ex, string.Empty, "Encode");
                }
            }  

			// The check applies after the check digit is appended. For example, three digits plus
			// a one-character check digit give four, which passes, while "1234" with that same
			// check digit gives five and throws. If the handle failed and was only logged, the
			// digits alone are checked.
			if (input.Length % 2 != 0)
            {
                throw new ArgumentException("input has invalid length");
            }

			IList<Segment> segments = Family2of5.EncodeInterleave2of5(input);
			
			// Quiet zones are inserted at index 0 and appended at the end, so they sit outside the
			// start and end guards.
			if (extractor.GetInt25Bearer() != Bearer.None)
			{
				segments.Add(0, Family2of5.QuitZone);
				segments.AddItem(Family2of5.QuitZone);
			}

			LinearBarcodeModel bcm = new LinearBarcodeModel(BarcodeType.Interleaved2of5, segments, humanReadableInput, checkChar);
			// The bearer is set after construction because the model's constructor does not accept
			// it.
			bcm.SetBearerBars(extractor.GetInt25Bearer());

			return bcm;

		}
    }
}
