/*
 * Maps each supported BarcodeType to an encoder class, creates encoder instances on demand, and
 * routes validation and encoding calls to them. The static constructor fills one dictionary with a
 * pair per type: the encoder's System.Type and an instance slot that starts null. GetEncoder fills
 * that slot with Activator.CreateInstance the first time a type is asked for, then returns
 * whatever the slot holds. IsValid and both Encode overloads go through GetEncoder, so an
 * unsupported type fails in one place for all of them. After construction the dictionary is only
 * read; the only later change is SetValue filling a pair's instance slot.
 */
using System;
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.Composite.Encoders;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Encoders.Linear.Code128;
using PE.BarcodeLibrary.Encoders.Linear.Eanandupc;
using PE.BarcodeLibrary.Encoders.Linear.Gs1Databar;
using PE.BarcodeLibrary.Encoders.Linear.Encoders;
using PE.BarcodeLibrary.Encoders.Linear.Twooffive;
using PE.BarcodeLibrary.Encoders.Linear_With_Addon;
using PE.BarcodeLibrary.Encoders.Stacked;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using PE.BarcodeLibrary.Linear;
using PE.BarcodeLibrary.Droid.Encoders.Linear.Eanandupc;
using PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon;
using CymeNia.Logging;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders {
  /// <summary>
  ///   This class holds the mappings between the supported barcode types and Encoders.
  /// </summary>
  public class BarcodeEncoder
  {
      /// <summary>
      ///   Supported encoders list.
      /// </summary>
      private static readonly Dictionary < BarcodeType, SimpleKeyValuePair < System.Type, Encoder >> _encoders;

      /// <summary>
      ///   Static constructor.
      /// </summary>
      static BarcodeEncoder()
      {
         // Dictionary.Add throws on a repeated key, so each BarcodeType can be added only once. A
         // second Add for the same type would make the static constructor fail and leave the class
         // unusable.
         _encoders = new Dictionary<BarcodeType, SimpleKeyValuePair<System.Type, Encoder>>();

         // LINEAR ENCODERS
         _encoders.Add(BarcodeType.ITF14, new SimpleKeyValuePair < System.Type, Encoder >(typeof (ITF14Encoder), null));
         _encoders.Add(BarcodeType.Interleaved2of5, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Interleaved2of5Encoder), null));

         // Only the class is recorded here, and the encoder is null, so no encoder constructor
         // runs until GetEncoder is called for that type.
         _encoders.Add(BarcodeType.EAN13, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Ean13Encoder), null));
         _encoders.Add(BarcodeType.JAN13, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Jan13Encoder), null));
         _encoders.Add(BarcodeType.EAN8, new SimpleKeyValuePair < System.Type, Encoder >(typeof (EAN8Encoder), null));
         _encoders.Add(BarcodeType.UPCA, new SimpleKeyValuePair < System.Type, Encoder >(typeof (UpcAEncoder), null));
         _encoders.Add(BarcodeType.UPCE, new SimpleKeyValuePair < System.Type, Encoder >(typeof (UpcEEncoder), null));
         _encoders.Add(BarcodeType.Ext2, new SimpleKeyValuePair<System.Type, Encoder>(typeof(TwoDigitsAddonEncoder), null));
         _encoders.Add(BarcodeType.Ext5, new SimpleKeyValuePair<System.Type, Encoder>(typeof(FiveDigitsAddonEncoder), null));

         _encoders.Add(BarcodeType.EAN13Ext2, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Ean13With2DigitsAddonEncoder), null));
         _encoders.Add(BarcodeType.EAN13Ext5, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Ean13With5DigitsAddonEncoder), null));
         _encoders.Add(BarcodeType.EAN8Ext2, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Ean8With2DigitsAddonEncoder), null));
         _encoders.Add(BarcodeType.EAN8Ext5, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Ean8With5DigitsAddonEncoder), null));

         _encoders.Add(BarcodeType.Code39, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code39Encoder), null));
         _encoders.Add(BarcodeType.Code39FullASCII, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code39FullAsciiEncoder), null));
         _encoders.Add(BarcodeType.Code93, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code93Encoder), null));
         _encoders.Add(BarcodeType.Code93FullASCII, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code93FullAsciiEncoder), null));

         _encoders.Add(BarcodeType.Code128, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code128Encoder), null));
         _encoders.Add(BarcodeType.Code128A, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code128AEncoder), null));
         _encoders.Add(BarcodeType.Code128B, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code128BEncoder), null));
         _encoders.Add(BarcodeType.Code128C, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Code128CEncoder), null));
         _encoders.Add(BarcodeType.GS1128, new SimpleKeyValuePair < System.Type, Encoder >(typeof (GS1128EncoderEncoder), null));
         _encoders.Add(BarcodeType.GS1Databar, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Gs1DatabarEncoder), null));
         _encoders.Add(BarcodeType.Gs1DatabarExpanded, new SimpleKeyValuePair < System.Type, Encoder >(typeof (Gs1DatabarExpandedEncoder), null));

         // STACKED
         _encoders.Add(BarcodeType.PDF417, new SimpleKeyValuePair < System.Type, Encoder >(typeof (PDF417Encoder), null));
         _encoders.Add(BarcodeType.MicroPDF417, new SimpleKeyValuePair < System.Type, Encoder >(typeof (MicroPDF417Encoder), null));

         // COMPOSITE
         _encoders.Add(BarcodeType.HIBC, new SimpleKeyValuePair < System.Type, Encoder >(typeof (HibcEncoder), null));

         // TWO DIMENSIONAL
         _encoders.Add(BarcodeType.QR, new SimpleKeyValuePair < System.Type, Encoder >(typeof (QrEncoder), null));
		 _encoders.Add(BarcodeType.DataMatrix, new SimpleKeyValuePair < System.Type, Encoder >(typeof (DataMatrixEncoder), null));
         _encoders.Add(BarcodeType.GS1DataMatrix, new SimpleKeyValuePair < System.Type, Encoder >(typeof (GS1DataMatrixEncoder), null));
		 _encoders.Add(BarcodeType.Aztec, new SimpleKeyValuePair<System.Type, Encoder>(typeof(AztecEncoder), null));
         _encoders.Add(BarcodeType.Codabar, new SimpleKeyValuePair<System.Type, Encoder>(typeof(CodabarEncoder), null));
         _encoders.Add(BarcodeType.Code11, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code11Encoder), null));
         _encoders.Add(BarcodeType.PharmaCode, new SimpleKeyValuePair<System.Type, Encoder>(typeof(PharmacodeEncoder), null));
         _encoders.Add(BarcodeType.Dutch_post, new SimpleKeyValuePair<System.Type, Encoder>(typeof(KixEncoder), null));
         // Named by the pickers alone: drawn as the Code 39 and Code 128 they are named for.
         _encoders.Add(BarcodeType.Code39ISBT, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code39Encoder), null));
         _encoders.Add(BarcodeType.Code39NoAIDC, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code39Encoder), null));
         _encoders.Add(BarcodeType.Code39NoIntChar, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code39Encoder), null));
         // Every Add creates a new pair, even when the class repeats. Cumtd128 and Code128
         // therefore each get their own Code128Encoder instance, and a density set on one does not
         // change the other.
         _encoders.Add(BarcodeType.Cumtd128, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code128Encoder), null));
         _encoders.Add(BarcodeType.Cumtd128A, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code128AEncoder), null));
         _encoders.Add(BarcodeType.Cumtd128B, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code128BEncoder), null));
         _encoders.Add(BarcodeType.Cumtd128C, new SimpleKeyValuePair<System.Type, Encoder>(typeof(Code128CEncoder), null));
      }

      /// <summary>
      ///   Get an encoder for the specified barcode type.
      /// </summary>
      /// <param name="barcodeType">Barcode type.</param>
      /// <returns>Encoder object for the specified barcode type.</returns>
      public static Encoder GetEncoder(BarcodeType barcodeType)
      {
         // check if encoder exist
         if (!_encoders.ContainsKey(barcodeType))
         {
            // An unlisted type is rejected here. IsValid turns this into false, while the Encode
            // overloads let the exception reach their caller.
            throw new ArgumentException($"barcodeType {barcodeType} not supported");
         }

         var kvp = _encoders[barcodeType];

         // A null value means that no instance has been made for this key yet, or that an earlier
         // attempt failed. Creation is therefore tried again on every call until it succeeds.
         if (kvp.GetValue() == null)
         {
            try
            {
               // Activator.CreateInstance needs a public parameterless constructor on the
               // registered class, and the cast needs that class to derive from Encoder. If either
               // fails, an exception is thrown and handled by the catch below.
               kvp.SetValue((Encoder)System.Activator.CreateInstance(kvp.GetKey()));
            }
            catch(System.Exception ex)
			{
               // The error is only logged, not rethrown, so the slot stays null for this type.
               ProxyLogger.Instance.Error(typeof(BarcodeEncoder), ex);
			}
         }
         // When creation failed this returns null. Encode then throws a NullReferenceException on
         // the encoder call, and IsValid reports false through its catch.
         return kvp.GetValue();
      }
      /// <summary>
      /// Check if string can be encoded for a certain barcode type.
      /// </summary>
      /// <param name="barcodeType">Barcode type.</param>
      /// <param name="input">Data to encode.</param>
      /// <returns>true if data is valid.</returns>
      public static bool IsValid(BarcodeType barcodeType, string input)
      {
         try
         {
            var encoder = GetEncoder(barcodeType);
            // Validate returns the input with optional data removed, or null when the input cannot
            // be encoded. Only a non-null result counts as valid, and the cleaned text is
            // discarded.
            return encoder.Validate(input) != null;
         }
         catch (System.Exception)
         {
            // Any exception means invalid input here, whether it comes from an unsupported type, a
            // null encoder, or a Validate that throws.
            return false;
         }
      }

      /// <summary>
      ///   Encodes a string to barcode using the specified type.
      /// </summary>
      /// <param name="barcodeType">Barcode type.</param>
      /// <param name="input">Data to encode.</param>
      /// <returns></returns>
      public static BarcodeModel Encode(BarcodeType barcodeType, string input)
      {
         // Default lets the encoder choose. If the encoder's supported list contains Default,
         // Encoder.Encode uses no check digit handler. Otherwise it uses the encoder's own default
         // algorithm and looks up its handler in CheckDigitAlgorithmCollection.
         return Encode(barcodeType, input, CheckDigitAlgorithm.Default);
      }

      /// <summary>
      ///   Encodes a string to custom barcode using the specified type with specific algorithm.
      /// </summary>
      /// <param name="barcodeType">Barcode type.</param>
      /// <param name="input">Data to encode.</param>
      /// <param name="checkDigitAlgorithm">Check digit algorithm.</param>
      /// <returns>Graphic object.</returns>
      public static BarcodeModel Encode(BarcodeType barcodeType, string input, CheckDigitAlgorithm checkDigitAlgorithm)
      {
         var encoder = GetEncoder(barcodeType);

         // Encoder.Encode validates the input first. It then throws ArgumentNullException for a
         // value outside the CheckDigitAlgorithm enum, and ArgumentException for a non-Default
         // algorithm the encoder does not list. Only after that does the internal Encode build the
         // model with the chosen handler.
         return encoder.Encode(input, checkDigitAlgorithm);
      }
   }
}
