/*
 * Static checks on user input that return normally when the input is acceptable and throw
 * CommonException otherwise: string length, forbidden characters, port range order, delimited
 * e-mail lists and required against available space. Each check stops at its first failure, so one
 * call reports one message. CheckFreeSpace reads SOptions.Instance first and reports the shortfall
 * through CHumanReadable.FormatSize.
 */
using System;
using System.Text.RegularExpressions;

namespace CommonTools
{
    /// <summary>
    /// Common validator implementation
    /// </summary>
    public class CCommonValidator
    {
        /// <summary>
        /// Validates string length
        /// </summary>
        /// <param name="name">variable name</param>
        /// <param name="value">string value</param>
        /// <param name="minLength">minimal allowed length</param>
        /// <param name="maxLength">maximum allowed length</param>
        /// <exception cref="CommonException"></exception>
        public static void ValidateLength(string name, string value, long minLength, long maxLength)
        {
            // Both bounds are inclusive: with minLength 1 and maxLength 5, "" is too short,
            // "abcde" passes and "abcdef" is too long. A null value throws NullReferenceException
            // here rather than CommonException.
            if (value.Length < minLength)
            {
                throw new CommonException("{0} is too short", name);
            }
            if (value.Length > maxLength)
            {
                throw new CommonException("{0} is too long", name);
            }
        }

        /// <summary>
        /// Validates string for allowed symbols
        /// </summary>
        /// <param name="name">variable name</param>
        /// <param name="value">string value</param>
        /// <param name="symbols">list of forbidden symbols</param>
        /// <exception cref="CommonException"></exception>
        public static void ValidateSymbols(string name, string value, char[] symbols)
        {
            // Each forbidden symbol is tested against the whole value with an ordinal Contains; an
            // empty symbols array lets any value pass.
            foreach (char symbol in symbols)
            {
                if (value.Contains(symbol.ToString()))
                {
                    throw new CommonException("{0} contains invalid symbols", name);
                }
            }
        }

        /// <summary>
        /// Validates port range
        /// </summary>
        /// <param name="begin">begiging of the ports range</param>
        /// <param name="end">ending of the ports range</param>
        /// <exception cref="CommonException"></exception>
        public static void ValidatePortRange(decimal begin,decimal end)
        {
            // Only the order is checked: equal ends such as 80:80 pass, and neither end is tested
            // against any port bounds.
            if (begin > end)
            {
                throw new CommonException("Invalid port range {0}:{1}", begin.ToString(), end.ToString() );
            }
        }

        /// <summary>
        /// Validates the email
        /// </summary>
        /// <param name="email">string with emails, delemited by ';', ',', space</param>
        /// <exception cref="CommonException"></exception>
        public static void ValidateEmailAddress(string email)
        {
            string[] names = email.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                ThrowEmailException(email);
            }
            foreach (string oneEmail in names)
            {
                // Each part needs one or more letters, digits, underscores, dots or hyphens on
                // both sides of a single @, so "a@b" passes while "a@b@c" and "name+tag@host"
                // fail; the first failing part is the one reported.
                if (!Regex.IsMatch(oneEmail, @"^[a-zA-Z0-9_\.\-]+@[a-zA-Z0-9_\.\-]+$"))
                    ThrowEmailException(oneEmail);
            }
        }

        private static void ThrowEmailException(string email)
        {
            throw new CommonException("The specified string \"{0}\" is not in the form required for an e-mail address", email);
        }

        /// <summary>
        /// Verify if there is enough free space
        /// </summary>
        /// <param name="size">required size</param>
        /// <param name="free">available size</param>
        /// <exception cref="CommonException"></exception>
        public static void CheckFreeSpace(long size, long free)
        {
            if (!SOptions.Instance.CheckFreeSpace)
            {
                return;
            }
            // Equal values pass. Example: size 3221225472 and free 1073741824 give a difference of
            // 2147483648, shown by FormatSize as "2.00 GB" under an en-US culture.
            if (size > free)
            {
                long difference = size - free;
                throw new CommonException("There is not enough free space. You need an additional {0}.", CHumanReadable.FormatSize(difference));
            }
        }
    }
}
