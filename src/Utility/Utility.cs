/*
 * Stateless static helpers for element swapping, password rules, enum listing, a root check, a
 * self-inverse character transform, random alphanumeric strings and integer parsing. The only
 * shared state is one Random instance used for string generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RestSharp.Extensions;

namespace itoken.Utility
{
    public static class Utility
    {
        internal static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }

        /// <summary>
        /// Out-of-range indexes throw; equal indexes return an equal string.
        /// </summary>
        internal static string Swap(string str, int index1, int index2)
        {
            StringBuilder sb = new StringBuilder(str);
            char tmp = sb[index1];
            sb[index1] = sb[index2];
            sb[index2] = tmp;
            return sb.ToString();
        }

        /// <summary>
        /// A null password throws at Length. RegexOptions.ECMAScript limits \d to ASCII 0-9, so
        /// "abcDE1" passes and "abcdef" fails.
        /// </summary>
        internal static bool IsPasswordValid(String password)
        {
            return password.Length >= 6 && Regex.Match(password, @"\d", RegexOptions.ECMAScript).Success &&
                   Regex.Match(password, @"[a-z]", RegexOptions.ECMAScript).Success &&
                   Regex.Match(password, @"[A-Z]", RegexOptions.ECMAScript).Success;
        }

        internal static IEnumerable<T> GetValues<T>()
        {
            // T must be an enum type, or Enum.GetValues throws ArgumentException.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Starts "su", sends "id" and reads one line of output. A reply containing "uid=0" means
        /// root was granted, so the result is false. No reply, a non-root uid, or a Java exception
        /// leaves the result true.
        /// </summary>
        internal static bool IsDeviceSecured()
        {
            //Check for rooting.
            Boolean isSecured = true;
            try
            {
                //Get Root Access
                Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec("su");

                //Create Input and Output streams     
                Java.IO.DataOutputStream os = new Java.IO.DataOutputStream(process.OutputStream);
                Java.IO.DataInputStream osRes = new Java.IO.DataInputStream(process.InputStream);

                if (null != os && null != osRes)
                {
                    //Writing the command  
                    os.WriteBytes("id\n");
                    os.Flush();

                    String currUid = osRes.ReadLine();
                    bool exitSu = false;
                    if (null == currUid)
                    {
                        isSecured = true;
                        exitSu = false;
                        Console.WriteLine("Can't get root access or denied by user");
                    }
                    else if (currUid.Contains("uid=0"))
                    {
                        isSecured = false;
                        exitSu = true;
                        Console.WriteLine("Root access granted");
                    }
                    else
                    {
                        isSecured = true;
                        exitSu = true;
                        Console.WriteLine("Root access rejected: " + currUid);
                    }

                    // "exit" is sent only when a uid line was read.
                    if (exitSu)
                    {
                        os.WriteBytes("exit\n");
                        os.Flush();
                    }
                }
                process.Destroy();
            }
            catch (Java.Lang.Exception e)
            {
                isSecured = true;
                // Root access is denied  
                Console.WriteLine("Root access rejected [" + e.Class.Name + "] : " + e.Message);
            }

            return isSecured;
        }

        /// <summary>
        /// Applying it twice returns the input, because the same XOR masks are used in both
        /// directions.
        /// </summary>
        internal static String DeString(String str)
        {
            int length = str.Length;
            char[] ds = new char[length];

            for (int i = 0; i < length; i++)
            {
                char c = str[i];
                // Precedence makes this c ^ (length - i) and (c >> 8) ^ i. For example "AB"
                // (length 2) gives 0x41^2 = 0x43 and 0x42^1 = 0x43 with high byte 1.
                byte low = (byte)(c ^ length - i);
                byte high = (byte)(c >> 8 ^ i);
                ds[i] = (char)((high << 8) | low);
            }

            return string.Intern(new string(ds));
        }

        static Random random = new Random();

        /// <summary>
        /// Each character is drawn independently from 62 letters and digits. A length of 0 gives
        /// "", and a negative length throws in Enumerable.Repeat.
        /// </summary>
        internal static String RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public static Boolean IsInteger(String str)
        {
            int result;
            // Uses the current culture and the Int32 range, so null, "3.0" or "99999999999" give
            // false.
            return int.TryParse(str, out result);
        }
    }
}
