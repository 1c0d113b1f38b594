/*
 * Static helpers for raw byte arrays: additive and XOR checksums, hex text in both directions,
 * slicing, reversing, zero trimming and padding, splitting and joining, equality tests, char and
 * ASCII conversion, and writing an array to a file. Most helpers build a new array, but several
 * return the input array itself when there is nothing to change, so callers must not assume they
 * own the result. CopySection is the shared slicing step behind the trim and split helpers and
 * does the range checks for them. Outfmt and ToBinHex render bytes as text, while FromBinHex
 * parses two-character hex pairs back into bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;


namespace Microsoft.Cryptography
{
	/// <summary>
	/// Collection of tools to manipulate byte[] arrays;
	/// </summary>
	public class ByteTools
	{
		#region CalcSum // 
        	public static uint CalcSum(byte[] bar)
        	{
            		// Sums every byte of the array; the count-based overload lets a caller
            		// checksum only a prefix.
            		return (CalcSum(bar.Length,bar));
        	}
        	public static uint CalcSum(int nin, byte[] bar)
        	{
            		uint ghs = 0;
            		// Only the first nin bytes are added, so nin must not exceed bar.Length.
            		// Example: {0xFF, 0x01, 0x02} gives 258, since the uint total does not wrap at
            		// 255 the way a byte would.
            		for(int i=0; i<nin; i++) ghs += bar[i];
            		return ghs;
        	}
	#endregion
		#region CalcXor // 
        public static uint CalcXor(byte[] bar)
        {
            return CalcXor(bar.Length,bar);
        }
        public static uint CalcXor(int nin, byte[] bar)
        {
            // Four accumulators, one per byte lane: byte i is XORed into lane i%4, so the array is
            // folded as a run of 4-byte words.
            uint[] ghs = new uint[4];
            
            int i=0;
            for(; i<nin; i++) ghs[i%4] ^= bar[i];
            // Each lane holds at most 0xFF, so shifting by 24, 16, 8 and 0 puts the lanes in
            // separate bytes and the additions never carry. Example: {1,2,3,4,5} leaves lanes
            // 1^5=4, 2, 3, 4, giving 0x04020304.
            return (ghs[0] << 24) + (ghs[1] <<16) + (ghs[2]<<8) + (ghs[3]);
        }
		#endregion
		#region Binary/Hexidecimal Conversion // 
        
        // Turn a byte 'b' into a 2-digit lower-case hex sequence
        static String Fmtbyte(byte b)
        {
            // The x2 format always yields two lower-case digits, so 0x0A becomes "0a".
            return b.ToString("x2");
        }
	
		#endregion
		#region Format Output // 

        /// <summary>
        /// Print a snippet of source code that declares and defines
        /// a byte array, [] called 'name'. This string will cut and
        /// pasted by the developer into somewhere in his source code.
        /// The purpose is to be able to hard-code common keys or
        /// pre-made payload in a test program.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="bar"></param>
        /// <returns></returns>
        public static String Outfmt(String name, byte[] bar)
        {
            return Outfmt(name, 0, bar.Length, bar);
        }
        public static String Outfmt(String name, int start, int n, byte[] bar)
        {
            // Builds text of the form byte [] name_bar = { 0x.., ... }; followed by a FlexInt
            // declaration wrapping that array, using bytes bar[start] through bar[start+n-1].
            String s = "byte [] " + name + "_bar = {\n";
            for(int i=0;i<n;i++)
            {
                s += (" 0x"+Fmtbyte(bar[start+i])+",");
                // Breaks the line after every 15th byte (i = 14, 29, ...); every entry keeps its
                // trailing comma, including the last, which C# array initializers allow.
                if(i%15==14) s+="\n";
            }
            s += ("\n};\n");
            s += ("FlexInt "+name+" = new FlexInt( "+name+"_bar );");
            return s;
        }

		#endregion
		#region Misc Byte** Functions/ Tools // 

        /// <summary>
        /// Make an average PEM file human-readable.
        /// </summary>
        /// <param name="instr"></param>
        /// <returns></returns>
        public static String CleanPemString(String instr)
        {
            String outstr = "";

            for(int i=0; i<instr.Length; i++)
            {
                char nch = instr[i];
                // Every '!' becomes a newline and all other characters pass through unchanged.
                if(nch == '!') nch = '\n';
                outstr = outstr + nch;
            }
            return outstr;
        }

        public static byte [] CopySection(int start, int n, byte[] bar)
        {
            // Rejects a section that runs past the end or starts before the array; on success the
            // result is a fresh array of exactly n bytes, even when it covers the whole input.
            if(start+n > bar.Length) throw(new ApplicationException("CutSection out of range to the right"));
            if(start<0) throw(new ApplicationException("CutSection out of range to the left"));
            byte[] rbar = new byte[n];
            for(int i=0; i<n; i++) rbar[i] = bar[start+i];
            return rbar;
        }

        public static byte [] Reverse(byte[] bar)
        {
            int k = bar.Length;
            byte[] retb = new byte[k];
            for(int i=0; i<k; i++)
            {
                // Element i takes the mirror element k-i-1 and the input is left untouched.
                // Example: {1,2,3} becomes {3,2,1}.
                retb[i] = bar[k-i-1];
            }
            return retb;
        }

        /// <summary>
        /// Find trailing zeroes and cut them off.
        /// </summary>
        /// <param name="bar"></param>
        /// <returns></returns>
        public static byte [] TrimZerosFromEnd(byte [] bar)
        {
            int endbyte = bar.Length-1;
            int i=endbyte;
            while(i>=0 && bar[i] == 0) i--;
            // With no trailing zero the same array instance is returned, not a copy. Example:
            // {1,2,0,0} stops at i=1 and copies two bytes; an all-zero array ends at i=-1 and
            // yields an empty array.
            if(i == endbyte) return(bar);
            return CopySection(0,i+1,bar);
        }
        
        public static byte [] TrimZerosFromFront(byte [] bar)
        {
            if(bar == null) return null;
            int endbyte = bar.Length-1;
            int i=0;
            while(i<=endbyte && bar[i] == 0) i++;
            // Same rules as TrimZerosFromEnd but scanning from index 0: an array with no leading
            // zero is returned as is, and an all-zero array leaves i equal to its length, so an
            // empty array is copied.
            if(i == 0) return(bar);
            return CopySection(i,bar.Length-i,bar);
        }


        public static byte [] Stuff(int n, byte stuff)
        {
            byte[] bs = new byte[n];
            // Stuff fills a new array of n bytes with one value; Zeros uses it with 0.
            for(int i=0; i<n; i++) bs[i]=stuff;
            return(bs);
        }
        
        public static byte[] Zeros(int n)
        {
            return(Stuff(n,0));
        }
        
        /// <summary>
        /// This is to add more significant zeros.
        /// </summary>
        /// <param name="bar"></param>
        /// <param name="nAdd"></param>
        /// <returns></returns>
        public static byte[] AddZeros(byte[] bar, int nAdd)
        {
            byte[] bor = new byte[bar.Length + nAdd];
            for(int i=0; i< bor.Length; i++)
            {
                byte b = 0;
                // Bytes of bar keep their indexes and the nAdd extra slots at the end stay zero;
                // these are the most significant positions when the array is read
                // least-significant byte first. Example: {5,6} with nAdd 2 gives {5,6,0,0}.
                if(i<bar.Length) b = bar[i];
                bor[i]=b;
            }
            return(bor);
        }

        // fill at the end with this
        public static byte[] PadTo(int n, byte stuff, byte[] bar)
        {
            int nFill = n-bar.Length;
            // An array already n bytes or longer is returned itself, never truncated.
            if(nFill <=0) return(bar);
            byte[] retbar = new byte[n];
            int i=0;
            for(; i<bar.Length; i++) retbar[i] = bar[i];
            // note that i is already initialized correctly
            for(;i<n; i++) retbar[i] = stuff;
            return(retbar);
        }

        public static void SplitOutBytes(byte[] bar, int n, out byte[] bor1, out byte[] bor2)
        {
            int barlen = bar.Length;
            // When n covers the whole array, bor1 is the input instance and bor2 is null rather
            // than empty. Example: a 5-byte array with n=2 gives {b0,b1} and {b2,b3,b4}.
            if(n >= barlen) 
            {
                bor1 = bar;
                bor2 = null;
            }
            else 
            {
                int len1 = n;
                int len2 = barlen-n;
                bor1 = CopySection(0,len1,bar);
                bor2 = CopySection(len1,len2,bar);
            }
        }

        public static String ToBinHex(byte[] bar, String fmt)
        {
            String outstr = "";
            for(int i=0; i<bar.Length; i++)
            {
                String nstr = bar[i].ToString(fmt);
                // fmt is a numeric format such as "X" or "x"; a value below 0x10 renders as one
                // digit, so 0x0A with "X" gives "A" and becomes "0A".
                if(nstr.Length <2) nstr = "0"+nstr;    // pad out to two bytes
                outstr += (nstr);
            }
            return outstr;
        }

        static public byte[] FromBinHex(String s)
        {
            // Reads s as consecutive two-character hex pairs; with an odd length the last
            // character is ignored, and a pair that is not hex makes byte.Parse throw. Example:
            // "0aFF" gives {0x0A, 0xFF}.
            int szbar = s.Length/2;
            byte[] bar = new byte[szbar];
            for(int i=0; i<szbar; i++)
            {
                String bstr = s.Substring(i*2, 2);
                bar[i] = byte.Parse(bstr, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return bar;
        }

        static public bool IsEq(byte[] b1, byte[] b2)
        {
            // The same instance, including both being null, counts as equal without a byte
            // comparison.
            if(b1 == b2) return true;
            if(b1.Length != b2.Length) return false;
            for(int i=0; i<b1.Length; i++)
            {
                if(b1[i] != b2[i]) return false;
            }
            return true;
        }

        static public char[] CvtToChr(byte[] bar)
        {
            if(bar == null) return null;
            char[] chr = new Char[bar.Length];
            for(int i=0; i<bar.Length; i++)
            {
                // Each byte becomes the char with the same code, so values above 0x7F map to
                // Latin-1 characters instead of being replaced.
                chr[i] = (char)bar[i];
            }   
            return chr;
        }

        static public string CvtToStr(byte[] bar)
        {
            // ASCIIEncoding decodes bytes above 0x7F as '?', so unlike CvtToChr this loses high
            // values.
            return new ASCIIEncoding().GetString(bar);
        }

        
        public static int WriteFile(String fname, byte[] bar)
        {
            using (FileStream fs = File.OpenWrite(fname))
            {
                // File.OpenWrite does not truncate an existing file, so the length is reset first;
                // otherwise a shorter array would leave old bytes after it.
                fs.SetLength(0);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(bar);
                bw.Close();
            }
            // The return value is always 0; failures surface as exceptions from the file calls.
            return 0;
        }

        public static byte[] UnicodeBytes(byte [] bees)
        {
            int szout = bees.Length * 2;
            // An empty input returns null, not an empty array.
            if(szout <= 0) return null;
            byte[] bar = new byte[szout];
            for(int i=0; i< bees.Length ; i++)
            {
                // Each byte goes to an even index and the odd slots stay zero, giving UTF-16
                // little-endian for ASCII input. Example: {0x41} becomes {0x41, 0x00}.
                bar[i*2] = bees[i];
            }
            return bar;
        }
        public static byte[] UnicodeBytes(String msg)
        {
            // Encoding as ASCII first turns any non-ASCII character into '?' before widening.
            byte[] inbar = new ASCIIEncoding().GetBytes(msg);
            int szout = inbar.Length * 2;
            if(szout <= 0) return null;
            byte[] bar = new byte[szout];
            for(int i=0;i<inbar.Length;i++)
            {
                bar[i*2] = inbar[i];
            }
            return bar;
        }

        public static byte[] Concatinate(byte[] bar1, byte[] bar2)
        {
            if(bar1 == null && bar2 == null) return null;
            // When one side is null the other array is returned itself, not copied; a new array is
            // built only when both are present.
            if(bar1 == null) return bar2;
            if(bar2 == null) return bar1;
            byte[] barY = new byte[ bar1.Length + bar2.Length ];
            int i=0;
            for(; i<bar1.Length; i++)
            {
                barY[i] = bar1[i];
            }
            i=0;
            for(; i<bar2.Length; i++)
            {
                barY[i+bar1.Length] = bar2[i];
            }
            return barY;
        }
        
        public static bool AreEqual(byte[] bar1, byte[] bar2)
        {
            // Unlike IsEq there is no shortcut for the same instance; the arrays are compared byte
            // by byte after the length check.
            if(bar1.Length != bar2.Length) return false;
            for(int i=0; i<bar1.Length; i++)
            {
                if(bar1[i] != bar2[i])
                {
                    return false;
                }
            }
            return true;
        }

		#endregion
    }
}
