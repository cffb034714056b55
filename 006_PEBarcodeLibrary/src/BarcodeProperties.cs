using System.Text.RegularExpressions;
using static PE.BarcodeLibrary.Encoders.Extensions;
using CymeNia.UDF;

namespace PE.BarcodeLibrary
{
    /// <summary>
    /// This class contains static methods that manipulate barcode properties.
    /// </summary>
    public static class BarcodeProperties
    {
        /// <summary>
        /// Alters a data string based on barcode type and check digit algorithm.  For example, UPCE data is zero filled
        /// and given its system code, and data that needs an even number of digits gets a leading zero.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <param name="checkDigitAlgorithm">The check digit algorithm for this barcode</param>
        /// <param name="data">The barcode data</param>
        /// <param name="mask">The barcode mask</param>
        /// <returns>The adjusted data string</returns>
        public static string AdjustData(BarcodeType barcodeType, CheckDigitAlgorithm checkDigitAlgorithm, string data, ref string mask)
        {
            // len starts as the raw input length, so any type not given a fixed length in the
            // switch below pads only to its own size, which means it is not padded at all unless a
            // mask changes len.
            int len = data.Length;
            string dataString = data;
            int supp = 0;

            // force marks every UPCE variant. It turns on the zero fill below and the final check
            // on the leading system digit when no padding is needed.
            bool force = false;
            // UPCE barcode types have their data zero filled and their system code verified.  Set the force variable
            // so later we can apply these rules.
            if (barcodeType == BarcodeType.UPCE || barcodeType == BarcodeType.UPCEExt2 ||
                barcodeType == BarcodeType.UPCEExt5 || barcodeType == BarcodeType.UPCE1 ||
                barcodeType == BarcodeType.UPCE1Ext2 || barcodeType == BarcodeType.UPCE1Ext5)
                force = true;

            if (barcodeType == BarcodeType.UPCEExt2 || barcodeType == BarcodeType.UPCE1Ext2)
                supp = 2;
            else if (barcodeType == BarcodeType.UPCEExt5 || barcodeType == BarcodeType.UPCE1Ext5)
                supp = 5;

            // forceSystem1 makes the UPCE1 variants start with system digit 1 instead of 0. The
            // final padding step keeps one position free for that digit.
            bool forceSystem1 = false;
            if (barcodeType == BarcodeType.UPCE1 ||
                barcodeType == BarcodeType.UPCE1Ext2 ||
                barcodeType == BarcodeType.UPCE1Ext5)
                forceSystem1 = true;

            // adjust UPCE barcodes
            if (data.Length <= 7 + supp && force)
            {
                // format supplemental barcode
                string supplemental;
                string noSupplemental;

                // split the data into main and supplemental parts
                if (supp > 0)
                {
                    // Anything past the last supp characters belongs to the main part. For
                    // example, "1234567" with supp 2 splits into main "12345" and supplemental
                    // "67".
                    if (data.Length > supp)
                    {
                        supplemental = data.Substring(data.Length - supp);
                        noSupplemental = data.Substring(0, data.Length - supp);
                    }
                    else
                    {
                        // When the input is no longer than the supplemental, all of it is treated
                        // as supplemental and zero filled on the left. For example, "7" with supp
                        // 5 becomes "00007" and the main part is empty.
                        supplemental = data;
                        noSupplemental = string.Empty;

                        string leadingZeros = string.Empty;
                        if (supplemental.Length < supp)
                            leadingZeros = string.Empty.PadLeft(supp - supplemental.Length, '0');

                        supplemental = leadingZeros + supplemental;
                    }
                }
                else
                {
                    supplemental = string.Empty;
                    noSupplemental = data;
                }

                // build the main data string
                if (noSupplemental.Length <= 7)
                {
                    // regular UPCE or Supplemental
                    if (forceSystem1)
                    {
                        // UPCE should use system code 1
                        string leadingNoSup = string.Empty;
                        // The main part is zero filled to 6 digits and then gets the system digit
                        // in front. For example, "123" becomes "1000123".
                        if (noSupplemental.Length < 6)
                            leadingNoSup = string.Empty.PadLeft(6 - noSupplemental.Length, '0');

                        // A 7-digit main part is taken to already hold its own system digit, so it
                        // is kept unchanged.
                        if (noSupplemental.Length < 7)
                        {
                            dataString = "1" + leadingNoSup + noSupplemental; // UPCE is 7 zero filled digits, 1 is system code
                        }
                        else
                            dataString = noSupplemental;
                    }
                    else
                    {
                        // UPCE types without system code 1 are only zero filled
                        string leadingNoSup = string.Empty;
                        // Without system 1, the main part is zero filled to 7 digits, so the
                        // leading system digit comes out as 0 whenever the input is shorter than
                        // 7.
                        if (noSupplemental.Length < 7)
                            leadingNoSup = string.Empty.PadLeft(7 - noSupplemental.Length, '0');

                        dataString = leadingNoSup + noSupplemental;
                    }
                }
                else
                {
                    // expanded UPCE
                    if (noSupplemental.Length > 0)
                        dataString = BarcodeProperties.ConvertUPCE6toUPCE11(noSupplemental, forceSystem1);
                    else
                        dataString = string.Empty;
                }

                // add the supplemental part of the data string
                dataString += supplemental;
            }

            // get count of asterisks in the mask
            int maskCount = 0;
            // maskCount counts every '*' placeholder. Later it replaces len for non-notched types
            // and decides how much GS1-128 padding is needed.
            if (mask.Length > 0)
                for (int index = 0; index < mask.Length; index++)
                    if (mask[index] == '*')
                        maskCount++;


            // format the "len" variable (used for padding)
            switch (barcodeType)
            {
                case BarcodeType.Ext2: len = 2; break;
                case BarcodeType.Ext5: len = 5; break;
                case BarcodeType.EAN8: len = 7; break;
                case BarcodeType.EAN8Ext2: len = 9; break;
                case BarcodeType.EAN8Ext5: len = 12; break;
                case BarcodeType.EAN13: len = 12; break;
                case BarcodeType.EAN13Ext2: len = 14; break;
                case BarcodeType.ITF14: len = 13; break;
                case BarcodeType.EAN13Ext5: len = 17; break;
                case BarcodeType.JAN13: len = 12; break;
                case BarcodeType.UPCA: len = 11; break;
                case BarcodeType.UPCAExt2: len = 13; break;
                case BarcodeType.UPCAExt5: len = 16; break;
                case BarcodeType.UPCE:
                case BarcodeType.UPCE1:
                    // UPCE lengths: 6 means bare digits, 7 means digits with the system digit, and
                    // anything longer is taken as the 11-digit expanded form.
                    if (dataString.Length <= 6) len = 6;
                    else if (dataString.Length <= 7) len = 7;
                    else len = 11;
                    break;
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCE1Ext2:
                    // These are the UPCE lengths plus the 2 supplemental digits.
                    if (dataString.Length <= 8) len = 8;
                    else if (dataString.Length <= 9) len = 9;
                    else len = 13;
                    break;
                case BarcodeType.UPCEExt5:
                case BarcodeType.UPCE1Ext5:
                    // This is 6 + 5 = 11, so a bare 6-digit UPCE with a 5-digit supplemental gets
                    // no extra padding.
                    if (dataString.Length <= 11) len = 11;
                    else if (dataString.Length <= 12) len = 12;
                    else len = 16;
                    break;
                case BarcodeType.Interleaved2of5:
                    // the number of digits, including a check digit, must be even
                    int length = GetHRLength(data);
                    int checkDigit = 0;
                    if (checkDigitAlgorithm != CheckDigitAlgorithm.None)
                        checkDigit = 1;

                    if ((length + checkDigit) % 2 == 1)
                        dataString = InsertLeadingData(dataString, "0");
                    break;
                // len takes the smallest valid length that is at least the data length. Input
                // longer than 31 keeps len at 20, so it is not padded.
                case BarcodeType.IntelligentMail: // 20, 25, 29, 31 are valid intelligent mail lengths
                    len = 20;
                    if (data.Length <= 20) len = 20;
                    else if (data.Length <= 25) len = 25;
                    else if (data.Length <= 29) len = 29;
                    else if (data.Length <= 31) len = 31;
                    break;
                case BarcodeType.Postnet: // 5, 6, 9, 11 are valid postnet lengths
                    // Input longer than 11 keeps its raw length, so no padding is added.
                    if (data.Length <= 5) len = 5;
                    else if (data.Length <= 6) len = 6;
                    else if (data.Length <= 9) len = 9;
                    else if (data.Length <= 11) len = 11;
                    break;
                // all of the following barcode types are completely alphanumeric.  this converts input data to upper case
                case BarcodeType.Code39:
                case BarcodeType.Code93:
                    // This upper-cases the raw data, not dataString, so it drops any UPCE
                    // adjustment made above. That has no effect here, since these are not UPCE
                    // types.
                    dataString = data.ToUpper();
                    break;
                case BarcodeType.Code128C:
                case BarcodeType.Cumtd128C:
                    // each part between escape sequences must have an even length
                    Regex r = new Regex(@"\{[a-zA-Z0-9]+\}");
                    string[] cont = r.Split(data);
                    MatchCollection m = r.Matches(data);
                    int i = 0;
                    dataString = string.Empty;
                    foreach (string s in cont)
                    {
                        int l = GetHRLength(s);
                        if ((l % 2) == 1)
                        {
                            dataString += "0";
                            mask = "*" + mask;
                        }
                        dataString += s;
                        if (i < m.Count)
                        {
                            var mt = m[i];
                            if (mt != null)
                                dataString += mt.ToString();
                        }
                        i++;
                    }
                    break;
                case BarcodeType.GS1128:
                    // determine number of parentheses and asterisks in the mask
                    if (mask.Length > 0)
                    {
                        // parenCount counts the '*' inside the first parenthesised group (the
                        // application identifier). maskCountGS counts every placeholder, and later
                        // also each check digit slot.
                        int parenCount = 0;
                        int maskCountGS = 0;
                        bool inParens = false;
                        bool closeParens = false;
                        int lastOpenParen = 0;

                        for (int index = 0; index < mask.Length; index++)
                        {
                            if (mask[index] == '(')
                            {
                                if (closeParens && lastOpenParen == 0)
                                    lastOpenParen = maskCountGS;
                                inParens = true;
                            }
                            else if (mask[index] == ')')
                            {
                                closeParens = true;
                                inParens = false;
                            }
                            else if (mask[index] == '*')
                            {
                                maskCountGS++;
                                if (inParens && !closeParens)
                                    parenCount++;
                            }
                        }

                        // adjust the data based on the mask
                        if (closeParens)
                        {
                            int hrLength = GetHRLength(dataString);
                            if (hrLength < parenCount)
                            {
                                // Note that this pads by the raw string length, while the
                                // comparison uses the HR length.
                                string leadingZeros = string.Empty.PadLeft(parenCount - dataString.Length, '0');
                                dataString = leadingZeros + dataString;
                                hrLength = GetHRLength(dataString);
                            }

                            if (hrLength < maskCount)
                            {
                                string leadingZeros = string.Empty.PadLeft(maskCount - hrLength, '0');
                                // Digits missing from the mask are inserted as zeros just after
                                // the identifier, so the identifier keeps its position.
                                dataString = dataString.Substring(0, parenCount) + leadingZeros + dataString.Substring(parenCount);
                            }

                            if (checkDigitAlgorithm == CheckDigitAlgorithm.MOD10)
                            {
                                closeParens = false;
                                int barcodeIndex = 0;
                                string checkDataString = string.Empty;
                                // This walk lines the mask up with dataString. Escape sequences
                                // are skipped as a whole, and only digits outside parentheses are
                                // summed. Each 'C' inserts a Mod 10 digit at the current position
                                // and then starts a new sum.
                                for (int index = 0; index < mask.Length; index++)
                                {
                                    if (mask[index] == '(')
                                    {
                                        checkDataString = string.Empty;
                                        closeParens = true;
                                    }
                                    else if (mask[index] == ')')
                                        closeParens = false;
                                    else if (mask[index] == '*')
                                    {
                                        if (barcodeIndex < dataString.Length)
                                        {
                                            if (dataString[barcodeIndex] == '{')
                                            {
                                                while (barcodeIndex < dataString.Length && dataString[barcodeIndex] != '}')
                                                    barcodeIndex++;

                                                barcodeIndex++;
                                            }
                                            else
                                            {
                                                if (!closeParens)
                                                    checkDataString += dataString[barcodeIndex];
                                            }
                                            barcodeIndex++;
                                        }
                                    }
                                    else if (mask[index] == 'C')
                                    {
                                        // For example, "1234567" gives 7+5+3+1=16 times 3 is 48,
                                        // plus 6+4+2=12 gives 60. 60 mod 10 is 0, so the check
                                        // digit is 0.
                                        int mod10Digit = CalculateMod10(checkDataString);

                                        // insert check digit
                                        dataString = dataString.Substring(0, barcodeIndex) + mod10Digit + dataString.Substring(barcodeIndex);

                                        maskCountGS++;
                                        barcodeIndex++;
                                        checkDataString = string.Empty;
                                    }
                                }
                                // After the check digits are inserted, each 'C' becomes an
                                // ordinary placeholder for the digit that now fills it.
                                mask = mask.Replace('C', '*');
                            }
                            else
                            {
                                mask = mask.Replace("C", string.Empty);
                            }
                        }

                        // The data may not print more characters than the mask has places for, or
                        // the mask would cut it short.
                        if (GetHRLength(dataString) > maskCountGS)
                            throw new System.ArgumentException();
                    }
                    break;
                case BarcodeType.HIBC:
                    dataString = dataString.ToUpper();
                    // This indexes dataString[0], so empty data throws an
                    // IndexOutOfRangeException.
                    if (dataString[0] != '+')
                        dataString = "+" + dataString;

                    // HIBC data is brought up to 7 characters by putting zeros right after the
                    // leading '+'. For example, "+AB" becomes "+0000AB".
                    while (dataString.Length < 7)
                    {
                        dataString = "0" + dataString.Remove(0, 1);
                        dataString = "+" + dataString;
                    }

                    len = dataString.Length;
                    break;
                // these barcode types need no data adjustment
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code39FullASCII:
                case BarcodeType.Code93FullASCII:
                case BarcodeType.DataMatrix:
                case BarcodeType.PDF417:
                case BarcodeType.CodablockF:
                case BarcodeType.QR:
                    break;
            }

            // apply mask to non-notched barcodes in order to handle the tall check digit scenario
            if (mask.Length > 0 && !BarcodeProperties.IsNotched(barcodeType))
            {
                // For non-notched types with a mask, the mask size decides the data length. A
                // check digit that appears in the HR text is added later, so its place is not
                // counted.
                len = maskCount;
                if (len > 0)
                    if (IncludeCheckDigitInHr(barcodeType))
                        len--;
            }


            // finalize data string
            if (len > dataString.Length)
            {
                int zeroCount = len - dataString.Length;
                // One position is kept free for the leading system digit 1 that is added below.
                if (forceSystem1)
                    zeroCount--;

                if (zeroCount > 0)
                {
                    string zeros = string.Empty.PadLeft(zeroCount, '0');
                    dataString = zeros + dataString;
                }

                if (forceSystem1)
                    dataString = "1" + dataString;

                return dataString;
            }
            else
            {
                if (force)
                {
                    // When no padding was needed, a UPCE value has to already begin with its
                    // system digit: 1 for UPCE1 types and 0 for the others. Otherwise an
                    // ArgumentException is thrown.
                    if ((forceSystem1 && dataString[0] != '1') ||
                        (!forceSystem1 && dataString[0] != '0'))
                        throw new System.ArgumentException();
                }

                return dataString;
            }
        }
        //This function will take upce6 data string and return 11 digit data string.
        public static string ConvertUPCE6toUPCE11(string data, bool forceSystem1)
        {
            string dataString0 = "0";
            if (forceSystem1) dataString0 = "1";
            // This expands UPC-E to UPC-A without its check digit. Input is at most 7 digits
            // including the system digit, or 6 when system 1 is forced.
            if (data.Length > 7 || (forceSystem1 && data.Length > 6)) throw new System.ArgumentException();

            string dataString, upcA;
            string lead_0 = string.Empty;

            if (data.Length == 7)
                dataString0 = string.Empty;

            if (data.Length < 6)
                lead_0 = string.Empty.PadLeft(6 - data.Length, '0');

            dataString = dataString0 + lead_0 + data;
            string checkString = dataString.Substring(0, 1);

            if (checkString != "0" && checkString != "1")
                throw new System.ArgumentException();

            // The last UPC-E digit chooses the expansion rule. For example, "0123453" gives
            // "01230000045".
            int checkNo = System.Convert.ToInt32(dataString.Substring(6, 1));
            if (checkNo < 3)
            {
                upcA = dataString.Substring(0, 1) + dataString.Substring(1, 2) + dataString.Substring(6, 1) + "0000" +
                       dataString.Substring(3, 3);
            }
            else if (checkNo == 3)
            {
                upcA = dataString.Substring(0, 1) + dataString.Substring(1, 3) + "00000" +
                       dataString.Substring(4, 2);
            }
            else if (checkNo == 4)
            {
                upcA = dataString.Substring(0, 1) + dataString.Substring(1, 4) + "00000" +
                       dataString.Substring(5, 1);
            }
            else
            {
                upcA = dataString.Substring(0, 1) + dataString.Substring(1, 5) + "0000" +
                       dataString.Substring(6, 1);
            }
            return upcA;
        }
        /// <summary>
        /// Gets the default mask based on the barcode type, and the plain or HR position of the barcode.  If the check
        /// digit is not included in the HR text, the size of the data, specified by the value argument, will determine
        /// the size of the default mask.
        /// </summary>
        /// <param name="barcodeType">The type of the barcode</param>
        /// <param name="hrPosition">The position of the human readable text</param>
        /// <param name="value">The barcode value</param>
        /// <returns>The default mask</returns>
        public static string GetDefaultMask(BarcodeType barcodeType, PositionPoint hrPosition, string value)
        {
            // Types whose check digit is left out of the HR text get one '*' per printed
            // character. Empty data gives " " rather than "", so it does not read as "no mask".
            if (hrPosition != PositionPoint.None)
            {
                if (!BarcodeProperties.IncludeCheckDigitInHr(barcodeType))
                {
                    int length = GetHRLength(value);
                    return (length == 0) ? " " : string.Empty.PadLeft(length, '*');
                }
            }

            // '%' marks a gap and 'C' the check digit. Types that are not listed fall through to
            // an empty mask.
            if (hrPosition == PositionPoint.BottomMiddle || hrPosition == PositionPoint.TopMiddle) // position is below or above
            {
                switch (barcodeType)
                {
                    case BarcodeType.UPCA: return "*%*****%*****%C";
                    case BarcodeType.UPCE: return "*%******%C";
                    case BarcodeType.UPCEExt2: return "*%******%C%**";
                    case BarcodeType.UPCEExt5: return "*%******%C%*****";
                    case BarcodeType.UPCE1Ext2: return "*%******%C%**";
                    case BarcodeType.UPCE1Ext5: return "*%******%C%*****";
                }
            }
            else if (hrPosition != PositionPoint.None) // any other position
            {
                switch (barcodeType)
                {
                    case BarcodeType.EAN8Ext2: return "*******C%**";
                    case BarcodeType.EAN8Ext5: return "*******C%*****";
                    case BarcodeType.EAN13Ext2: return "************C%**";
                    case BarcodeType.EAN13Ext5: return "************C%*****";
                    case BarcodeType.UPCAExt2: return "***********C%**";
                    case BarcodeType.UPCAExt5: return "***********C%*****";
                    case BarcodeType.UPCEExt2: return "*******C%**";
                    case BarcodeType.UPCEExt5: return "*******C%*****";
                    case BarcodeType.UPCE1Ext2: return "*******C%**";
                    case BarcodeType.UPCE1Ext5: return "*******C%*****";
                    case BarcodeType.ITF14: return "* ** ***** ***** *";
                    case BarcodeType.Ext2:
                    case BarcodeType.Ext5:
                    case BarcodeType.EAN8:
                    case BarcodeType.EAN13:
                    case BarcodeType.UPCA:
                    case BarcodeType.UPCE:
                        break;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets a value indicating whether the specified barcode type is notched.  A notched barcode type has tall
        /// characters.  A barcode type that is not notched can have a tall check digit.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <returns>True if the barcode type is notched</returns>
        public static bool IsNotched(BarcodeType barcodeType)
        {
            switch (barcodeType)
            {
                case BarcodeType.EAN8:
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                case BarcodeType.EAN13:
                case BarcodeType.EAN13Ext2:
                case BarcodeType.EAN13Ext5:
                case BarcodeType.UPCA:
                case BarcodeType.UPCAExt2:
                case BarcodeType.UPCAExt5:
                case BarcodeType.UPCE:
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCEExt5:
                case BarcodeType.JAN13:
                case BarcodeType.UPCE1:
                case BarcodeType.UPCE1Ext2:
                case BarcodeType.UPCE1Ext5:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the specified barcode type should have its check digit included in the
        /// HR text.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <returns>True if the check digit is included in the HR text</returns>
        public static bool IncludeCheckDigitInHr(BarcodeType barcodeType)
        {
            switch (barcodeType)
            {
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code128C:
                case BarcodeType.GS1128:
                case BarcodeType.Code93:
                case BarcodeType.Code93FullASCII:
                case BarcodeType.Cumtd128:
                case BarcodeType.Cumtd128A:
                case BarcodeType.Cumtd128B:
                case BarcodeType.Cumtd128C:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the adjustment to make to an existing horizontal position.  This ensures the correct horizontal
        /// position for barcode types with a supplemental part.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <param name="hrLocation">The HR text location</param>
        /// <param name="density">The printer density</param>
        /// <returns>The horizontal adjustment</returns>
        public static double HorzPositionAdjustment(BarcodeType barcodeType, PositionPoint hrLocation, double density)
        {
            switch (barcodeType)
            {
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                    return -8.0 * density;
            }

            // The supplemental types listed here shift left by 8 dots only when the HR text is
            // beside the bar code. The EAN-8 supplemental types shift at every position.
            if (!(hrLocation == PositionPoint.BottomMiddle || hrLocation == PositionPoint.TopMiddle))
            {
                switch (barcodeType)
                {
                    case BarcodeType.EAN13Ext2:
                    case BarcodeType.EAN13Ext5:
                    case BarcodeType.UPCAExt2:
                    case BarcodeType.UPCAExt5:
                    case BarcodeType.UPCEExt2:
                    case BarcodeType.UPCEExt5:
                    case BarcodeType.UPCE1Ext2:
                    case BarcodeType.UPCE1Ext5:
                        return -8.0 * density;
                }
            }

            return 0;
        }

        /// <summary>
        /// Adjusts an existing dot height based on certain barcode properties.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <param name="dotHeight">The original dot height</param>
        /// <param name="narrowBar">The value of the narrow bar</param>
        /// <param name="xyRatio">The X/Y ratio</param>
        /// <returns>The adjusted dot height</returns>
        public static double AdjustHeight(BarcodeType barcodeType, double dotHeight, double narrowBar, double xyRatio)
        {
            switch (barcodeType)
            {
                case BarcodeType.DataMatrix:
                case BarcodeType.PDF417:
                case BarcodeType.GS1DataMatrix:
                case BarcodeType.MicroPDF417:
                case BarcodeType.Aztec:
                    // For 2D symbols, the height comes from the module width times the X/Y ratio.
                    // The dot height that was passed in is ignored.
                    return narrowBar * xyRatio;
            }
            return dotHeight;
        }

        /// <summary>
        /// Returns the amount of quiet zone that must be applied around a barcode based on its type, and its HR text position.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        /// <param name="hrPosition">The HR text position</param>
        /// <param name="density">The printer density</param>
        /// <returns>The quiet zone size</returns>
        public static int GetQuietZoneSize(BarcodeType barcodeType, PositionPoint hrPosition, double density)
        {
            switch (barcodeType)
            {
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                case BarcodeType.EAN13Ext2:
                case BarcodeType.EAN13Ext5:
                case BarcodeType.UPCAExt2:
                case BarcodeType.UPCAExt5:
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCEExt5:
                case BarcodeType.UPCE1Ext2:
                case BarcodeType.UPCE1Ext5:
                    // The value 9 is a fixed module count and does not depend on density.
                    return 9;
            }

            if (hrPosition == PositionPoint.TopMiddle || hrPosition == PositionPoint.BottomMiddle)
            {
                switch (barcodeType)
                {
                    case BarcodeType.EAN13:
                    case BarcodeType.UPCA:
                    case BarcodeType.UPCE:
                    case BarcodeType.JAN13:
                    case BarcodeType.UPCE1:
                        return 9;
                }
            }
            return 0;
        }

        #region helper methods

        // returns the length of the barcode not including bracket text that is not in the HR list of escape sequences.
        // that is to say, { ascii NUL } is equal to 1.  this method is necessary because the length of the mask must
        // be equal to the length of the data that is printed.
        private static int GetHRLength(string value)
        {
            bool inBrackets = false;
            int textLength = 0;
            int excess = 0;
            int extra = 0;
            string bracketText = string.Empty;

            for (int i = 0; i < value.Length; i++)
            {
                if (!inBrackets && value[i] == '{')
                    inBrackets = true;
                else if (inBrackets && value[i] != '}')
                    bracketText += value[i];

                // Characters inside braces go into extra until the '}' is seen. An unrecognised
                // tag adds its full brace length through excess, and a recognised one adds
                // nothing. For example, "A{NUL}B" counts 2 when {NUL} is found in the escape
                // table, or 7 when it is not. Note that excess is overwritten, not added to.
                if (inBrackets)
                    extra++;
                else
                    textLength++;

                if (inBrackets && value[i] == '}')
                {
                    if (!ValidBracketText(bracketText))
                        excess = extra;
                    bracketText = string.Empty;
                    extra = 0;
                    inBrackets = false;
                }
            }
            // A '{' with no closing '}' still counts in full through extra.
            return textLength + excess + extra;
        }

        private static bool ValidBracketText(string textInBracket)
        {
            string tag = "{" + textInBracket + "}";
            if (EscapeSequenceDictionary.Get(tag) != null)
                return true;

            if (textInBracket.Equals("BARS") || textInBracket.Equals("BOX") || textInBracket.Equals("NONE"))
                return true;

            return false;
        }

        private static int CalculateMod10(string value)
        {
            int lengthCounter = 0;
            int evenSideCounter = 0;
            int oddSideCounter = 0;

            // Positions are counted from the right and include non-digit characters, but only
            // digits are summed. The rightmost digit is weighted 3 and the next one 1.
            for (int index = value.Length - 1; index >= 0; index--)
            {
                if (char.IsDigit(value[index]))
                {
                    if (lengthCounter % 2 == 0)
                        evenSideCounter += System.Convert.ToInt32(value[index].ToString());
                    else
                        oddSideCounter += System.Convert.ToInt32(value[index].ToString());
                }
                lengthCounter++;
            }
            int mod10check = 10 - ((evenSideCounter * 3 + oddSideCounter) % 10);
            if (mod10check == 10)
                return 0;
            else
                return mod10check;
        }

        private static string InsertLeadingData(string data, string insertData)
        {
            // When the data starts with an escape sequence, the zero goes just after the first
            // '}', so the tag stays first. Empty data goes to this branch too and comes back
            // empty.
            if (data.Length != 0 && data[0] != '{')
                return insertData + data;
            else
            {
                string newData = string.Empty;
                bool insertZeros = true;
                foreach (char c in data)
                {
                    newData += c;
                    if (insertZeros)
                    {
                        if (c == '}')
                        {
                            insertZeros = false;
                            newData = newData + "0";
                        }
                    }
                }
                return newData;
            }
        }
        #endregion
    }
}
