/*
 * Defines license expiry rules and a license key that packs product, serial, type, expiry, item
 * limit and group flags into an 80-bit record with a 5-bit checksum. Encode builds the record with
 * ToBits, XORs it with a pattern, twice adds random filler bits and scrambles through
 * LicenseHelper, and then inserts five marker bits that tell Decode which of two layouts was used.
 * The second layout also carries an 80-bit privateID. Decode undoes these steps in reverse order,
 * and Parse checks the checksum and the field ranges, throwing on any invalid key. An expiry is
 * either a fixed date or a period counted from a start date.
 */
using System;

namespace License
{
    public abstract class Expiry : System.ICloneable
    {
        /// <summary>
        /// Clone is abstract so that LicenseKey.Clone can deep-copy whichever kind of expiry it
        /// holds.
        /// </summary>
        abstract public object Clone();

        protected Expiry()
        {
        }

        /// <summary>
        /// initialDate is the start from which a period is counted; a fixed date ignores it.
        /// </summary>
        abstract public DateTime GetExpiryDate(DateTime initialDate);
    }

    public class ExpiryDate : Expiry
    {
        public DateTime Date;

        public override bool Equals(object obj)
        {
            if (!(obj is ExpiryDate)) return false;

            if (this.Date != ((ExpiryDate)obj).Date) return false;

            return true;
        }

        public override object Clone()
        {
            return new ExpiryDate(this.Date);
        }

        public ExpiryDate(DateTime date)
        {
            this.Date = date;
        }

        public override DateTime GetExpiryDate(DateTime initialDate)
        {
            return this.Date;
        }

        /// <summary>
        /// An impossible month or day throws from DateTime, and Parse reports that as an invalid
        /// key.
        /// </summary>
        public ExpiryDate(int year, byte month, byte day)
        {
            this.Date = new DateTime(year, month, day);
        }
    }

    public class ExpiryPeriod : Expiry
    {
        /// <summary>
        /// Period is a unit code from 1 to 4, and Value is how many of that unit to add.
        /// </summary>
        public byte Period;
        public byte Value;

        public override bool Equals(object obj)
        {
            if (!(obj is ExpiryPeriod)) return false;

            if (this.Period != ((ExpiryPeriod)obj).Period) return false;
            if (this.Value != ((ExpiryPeriod)obj).Value) return false;

            return true;
        }

        public override object Clone()
        {
            return new ExpiryPeriod(this.Period, this.Value);
        }

        public ExpiryPeriod(byte period, byte value)
        {
            this.Period = period;
            this.Value = value;
        }

        /// <summary>
        /// Unit 1 adds days, 2 adds blocks of five days, 3 adds months and 4 adds blocks of three
        /// months; Period 4 with Value 2 adds six months. Any other unit code throws.
        /// </summary>
        public override DateTime GetExpiryDate(DateTime initialDate)
        {
            if (this.Period == 1)
                return initialDate.AddDays(this.Value);

            if (this.Period == 2)
                return initialDate.AddDays(this.Value * 5);

            if (this.Period == 3)
                return initialDate.AddMonths(this.Value);

            if (this.Period == 4)
                return initialDate.AddMonths(this.Value * 3);

            throw new InvalidOperationException("Invalid license.");
        }
    }

    public class LicenseKey : System.ICloneable
    {
        public byte Product;
        public uint Serial;
        public LicenseType Type;
        public Expiry Expiry;
        public int MaxItems;
        /// <summary>
        /// Used only by the second layout, which requires exactly 80 entries. Decode fills it only
        /// for that layout and otherwise leaves it as it was.
        /// </summary>
        public bool[] privateID;
        public LicenseGroup Group;

        #region Copy & comparison

        /// <summary>
        /// Compares every field. Expiry is compared by value, and a null expiry equals only another
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            LicenseKey license = obj as LicenseKey;

            if (license == null)
                return false;

            if (this.Product != license.Product)
                return false;

            if (this.Serial != license.Serial)
                return false;

            if (this.Group != license.Group)
                return false;

            if (this.Expiry == null && license.Expiry != null)
                return false;

            if (this.Expiry != null && license.Expiry == null)
                return false;

            if (this.Expiry != null && license.Expiry != null && !this.Expiry.Equals(license.Expiry))
                return false;

            if (this.Type != license.Type)
                return false;

            if (this.MaxItems != license.MaxItems)
                return false;

            if (false == Common.Common.Equals(this.privateID, license.privateID))
                return false;

            return true;
        }

        /// <summary>
        /// Deep copy: Expiry and privateID are cloned, so changing the copy leaves the original
        /// untouched.
        /// </summary>
        public object Clone()
        {
            LicenseKey license = new LicenseKey();

            license.Product = this.Product;
            license.Serial = this.Serial;
            license.Group = this.Group;

            if (this.Expiry == null)
                license.Expiry = null;
            else
                license.Expiry = (Expiry)this.Expiry.Clone();

            license.Type = this.Type;
            license.MaxItems = this.MaxItems;

            if (this.privateID == null)
                license.privateID = null;
            else
                license.privateID = (bool[])this.privateID.Clone();

            return license;
        }

        #endregion

        #region Encode/Decode

        public void Decode(string s)
        {
            bool[] result;
            // Dashes and surrounding whitespace are removed. Only 25 or 49 characters are
            // accepted, one length for each layout.
            string encodedKey = s.Replace("-", "").Trim();
            if (encodedKey.Length != 25 && encodedKey.Length != 49) // Check length
                throw new Exception("Invalid key.");

            bool[] reKey = LicenseHelper.KeyToBits(encodedKey); // Recompose bits
            // Bits 17, 35, 53, 71 and 89 are the marker slots AddEncodingType fills. Read as a
            // number, its Type1 pattern gives 1 and its Type2 pattern gives 2.
            uint encodingType = Common.Common.ToUInt(new bool[] { reKey[17], reKey[35], reKey[53], reKey[71], reKey[89] });

            // Takes 17 bits from each of the first five 18-bit groups and then everything from bit
            // 90 on. This drops the five markers and undoes AddEncodingType.
            bool[] keyTmp = new bool[reKey.Length - 5]; // Remove attached bits
            for (int n = 0; n < 5; n++)
                Common.Common.Copy(reKey, keyTmp, n * 18, n * 17, 17);

            Common.Common.Copy(reKey, keyTmp, 90, 85, reKey.Length - 90);

            // Layout 1 runs Encode's Type1 path backwards. It unscrambles with Type2 and keeps
            // five bits of every six over 20 groups, giving 100 bits. It then unscrambles with
            // Type1 and keeps four of every five, giving 80, and finally removes the XOR pattern.
            if (encodingType == 1)
            {
                bool[] tmp0 = LicenseHelper.Scramble(keyTmp, ScrambleType.Type2, true);

                bool[] tmp1 = new bool[100];
                for (int n = 0; n < 20; n++)
                    Common.Common.Copy(tmp0, tmp1, n * 6, n * 5, 5);

                bool[] tmp2 = LicenseHelper.Scramble(tmp1, ScrambleType.Type1, true);

                bool[] tmp3 = new bool[80];
                for (int n = 0; n < 20; n++)
                    Common.Common.Copy(tmp2, tmp3, n * 5, n * 4, 4);

                result = Common.Common.Xor(tmp3, LicenseHelper.XorPattern(80));
            }
            else if (encodingType == 2)
            {
                // Layout 2 uses the same steps with 40 groups and the scramble types of Encode's
                // Type2 path, giving 160 bits. The first 80 are the license record and the last 80
                // become privateID.
                bool[] tmp0 = LicenseHelper.Scramble(keyTmp, ScrambleType.Type1, true);

                bool[] tmp1 = new bool[200];
                for (int n = 0; n < 40; n++)
                    Common.Common.Copy(tmp0, tmp1, n * 6, n * 5, 5);

                bool[] tmp2 = LicenseHelper.Scramble(tmp1, ScrambleType.Type3, true);

                bool[] tmp3 = new bool[160];
                for (int n = 0; n < 40; n++)
                    Common.Common.Copy(tmp2, tmp3, n * 5, n * 4, 4);

                bool[] tmp4 = Common.Common.Xor(tmp3, LicenseHelper.XorPattern(160));

                result = Common.Common.Extract(tmp4, 0, 80);
                this.privateID = Common.Common.Extract(tmp4, 80, 80);
            }
            else
                throw new Exception("Invalid key.");

            this.Parse(result);
        }

        /// <summary>
        /// Bits 75 to 79 must equal the checksum of bits 0 to 74. The fields are: 0–7 product, 8–15
        /// filler, 16–39 serial, 40–43 type, 44–49 expiry code, 50–53 period or month, 54–58 value
        /// or day, 59–62 item-limit index, 63–66 group flags.
        /// </summary>
        private void Parse(bool[] bits)
        {
            bool[] check = Common.Common.Extract(bits, 75, 5);
            bool[] check2 = Common.Common.GetChecksum(Common.Common.Extract(bits, 0, 75), 5);

            if (!Common.Common.Equals(check, check2))
                throw new Exception("Invalid license key.");

            this.Product = (byte)Common.Common.ToUInt(Common.Common.Extract(bits, 0, 8));

            // Only product codes 1 and 2 are accepted.
            if (this.Product < 1 || this.Product > 2)
                throw new Exception("Invalid license key.");

            this.Serial = Common.Common.ToUInt(Common.Common.Extract(bits, 16, 24));

            this.Type = (LicenseType)((int)Common.Common.ToUInt(Common.Common.Extract(bits, 40, 4)));

            try
            {
                uint Convivence;
                uint Period;
                uint Value;

                Convivence = Common.Common.ToUInt(Common.Common.Extract(bits, 44, 6));
                Period = Common.Common.ToUInt(Common.Common.Extract(bits, 50, 4));
                Value = Common.Common.ToUInt(Common.Common.Extract(bits, 54, 5));

                // Code 63 marks a period expiry and 0 means no expiry. Any other code is a year
                // offset from 2018, with the next two fields as month and day; code 5 means 2018 +
                // 5.
                if (Convivence == 63) // Period
                    this.Expiry = new ExpiryPeriod((byte)Period, (byte)Value);
                else if (Convivence == 0) // No expiry
                    this.Expiry = null;
                else // Date
                    this.Expiry = new ExpiryDate((int)Convivence + 2018, (byte)Period, (byte)Value);

            }
            catch (Exception)
            {
                // Any exception from building the expiry, such as an impossible date, is reported
                // as an invalid key.
                throw new Exception("Invalid license key.");
            }

            byte itemsLimit = (byte)Common.Common.ToUInt(Common.Common.Extract(bits, 59, 4));
            this.MaxItems = this.DecodeItemsLimit(itemsLimit);

            this.Group = LicenseGroup.None;
            if (bits[63])
                this.Group = this.Group | LicenseGroup.Public;
            if (bits[64])
                this.Group = this.Group | LicenseGroup.Internal;
            if (bits[65])
                this.Group = this.Group | LicenseGroup.Test;
            if (bits[66])
                this.Group = this.Group | LicenseGroup.Beta;
        }

        /// <summary>
        /// Maps a stored index to an item limit, so index 4 gives 100. Indices above 9 are
        /// rejected.
        /// </summary>
        private int DecodeItemsLimit(byte value)
        {
            int[] tab = { 0, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };

            if (value > 9)
                throw new Exception("Invalid license key.");

            return tab[value];
        }

        /// <summary>
        /// Only exact table values can be encoded: 100 gives index 4, while 150 throws.
        /// </summary>
        private byte EncodeItemsLimit(int maxItems)
        {
            int[] tab = { 0, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };

            for (byte n = 0; n < tab.Length; n++)
            {
                if (tab[n] == maxItems)
                    return n;
            }

            throw new Exception("Invalid license key.");
        }

        /// <summary>
        /// Builds the 80-bit record that Parse reads back. Each field is taken from the tail of
        /// ToBoolArray's output, starting at offset 24 for 8 bits, 8 for 24 bits, 28 for 4 bits,
        /// and so on.
        /// </summary>
        private bool[] ToBits()
        {
            bool[] bits = new bool[80];
            Random random = new Random();

            Common.Common.Copy(Common.Common.ToBoolArray(this.Product), bits, 24, 0, 8);

            // Bits 8–15 and 71–74 are random, so the same license encodes to a different record
            // each time. Parse ignores them, but bits 71–74 fall inside the checksummed range.
            for (int n = 8; n < 16; n++)
                bits[n] = random.Next(0, 2) == 1;

            Common.Common.Copy(Common.Common.ToBoolArray(this.Serial), bits, 8, 16, 24);

            Common.Common.Copy(Common.Common.ToBoolArray((uint)this.Type), bits, 28, 40, 4);

            if (this.Expiry is ExpiryPeriod)
            {
                Common.Common.Copy(Common.Common.ToBoolArray(63), bits, 26, 44, 6);
                Common.Common.Copy(Common.Common.ToBoolArray(((ExpiryPeriod)this.Expiry).Period), bits, 28, 50, 4);
                Common.Common.Copy(Common.Common.ToBoolArray(((ExpiryPeriod)this.Expiry).Value), bits, 27, 54, 5);
            }
            else if (this.Expiry is ExpiryDate)
            {
                // The year is stored as an offset from 2018 in six bits. Only offsets 1 to 62 read
                // back as dates, because Parse treats 0 as no expiry and 63 as a period.
                Common.Common.Copy(Common.Common.ToBoolArray((uint)((ExpiryDate)this.Expiry).Date.Year - 2018), bits, 26, 44, 6);
                Common.Common.Copy(Common.Common.ToBoolArray((uint)((ExpiryDate)this.Expiry).Date.Month), bits, 28, 50, 4);
                Common.Common.Copy(Common.Common.ToBoolArray((uint)((ExpiryDate)this.Expiry).Date.Day), bits, 27, 54, 5);
            }
            else
            {
                // With no expiry, bits 44 to 58 are cleared, and Parse reads that as code 0.
                for (int n = 44; n < 44 + 15; n++)
                    bits[n] = false;
            }

            Common.Common.Copy(Common.Common.ToBoolArray(this.EncodeItemsLimit(this.MaxItems)), bits, 28, 59, 4);

            // Each group flag gets its own bit, so any combination of flags can be stored.
            bits[63] = (this.Group & LicenseGroup.Public) > 0;
            bits[64] = (this.Group & LicenseGroup.Internal) > 0;
            bits[65] = (this.Group & LicenseGroup.Test) > 0;
            bits[66] = (this.Group & LicenseGroup.Beta) > 0;

            for (int n = 0; n < 71 - 67; n++)
                bits[67 + n] = false;

            for (int n = 71; n < 75; n++)
                bits[n] = random.Next(0, 2) == 1;

            for (int n = 75; n < 80; n++)
                bits[n] = false;

            // The checksum is computed after bits 75 to 79 have been cleared, then written into
            // those bits.
            Common.Common.Copy(Common.Common.GetChecksum(bits, 5), bits, 0, 75, 5);

            return bits;
        }

        /// <summary>
        /// Type1 encodes the 80-bit record alone, while Type2 also appends privateID. Decode tells
        /// the two apart by their marker bits and by the key length.
        /// </summary>
        public string Encode(LicenseEncodeType type)
        {
            bool[] tmp2;
            bool[] tmp3;

            Random random = new Random();

            if (type == LicenseEncodeType.Type2)
            {
                // Type2 needs privateID with exactly 80 entries; this is checked before any bits
                // are built.
                if (this.privateID == null || this.privateID.Length != 80)
                    throw new ArgumentOutOfRangeException("License error.");
            }

            bool[] bits = this.ToBits();

            // Mirrors Decode's layout 1: 80 bits grow to 100 and then 120 with random filler, and
            // the markers bring the total to 125.
            if (type == LicenseEncodeType.Type1)
            {
                bool[] tmp0 = LicenseHelper.InsertRandomBits(Common.Common.Xor(bits, LicenseHelper.XorPattern(80)), 4, 20, random);
                bool[] tmp1 = LicenseHelper.Scramble(tmp0, ScrambleType.Type1, false);

                bool[] tmp9 = LicenseHelper.InsertRandomBits(tmp1, 5, 20, random);
                tmp2 = LicenseHelper.Scramble(tmp9, ScrambleType.Type2, false);
                tmp3 = this.AddEncodingType(tmp2, LicenseEncodeType.Type1);
            }
            else
            {
                // The same steps over the 160-bit record-plus-privateID, growing to 200, then 240,
                // then 245 bits with the markers.
                bool[] tmp0 = LicenseHelper.InsertRandomBits(Common.Common.Xor(Common.Common.Concat(bits, this.privateID), LicenseHelper.XorPattern(160)), 4, 40, random);
                bool[] tmp1 = LicenseHelper.Scramble(tmp0, ScrambleType.Type3, false);

                bool[] tmp9 = LicenseHelper.InsertRandomBits(tmp1, 5, 40, random);
                tmp2 = LicenseHelper.Scramble(tmp9, ScrambleType.Type1, false);
                tmp3 = this.AddEncodingType(tmp2, LicenseEncodeType.Type2);
            }

            return LicenseHelper.BitsToKey(tmp3);
        }

        /// <summary>
        /// Moves the first 85 bits into five groups of 17, each followed by a marker slot at 17,
        /// 35, 53, 71 or 89, and shifts the rest up by five. At least 90 input bits are required.
        /// </summary>
        protected bool[] AddEncodingType(bool[] bits, LicenseEncodeType type)
        {
            if (bits.Length < 90)
                throw new ArgumentOutOfRangeException("License error.");

            bool[] tmpKey = new bool[bits.Length + 5];
            for (int n = 0; n < 5; n++)
                Common.Common.Copy(bits, tmpKey, n * 17, n * 18, 17);

            Common.Common.Copy(bits, tmpKey, 85, 90, bits.Length - 85);

            // Exactly one marker is set: bit 89 for Type1 and bit 71 for Type2. Decode reads these
            // as 1 and 2.
            if (type == LicenseEncodeType.Type1)
            {
                tmpKey[17] = false;
                tmpKey[35] = false;
                tmpKey[53] = false;
                tmpKey[71] = false;
                tmpKey[89] = true;
            }
            else
            {
                tmpKey[17] = false;
                tmpKey[35] = false;
                tmpKey[53] = false;
                tmpKey[71] = true;
                tmpKey[89] = false;
            }

            return tmpKey;
        }

        #endregion
    }
}
