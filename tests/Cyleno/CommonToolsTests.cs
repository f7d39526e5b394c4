/*
 * Checks the CommonTools validators, which report failures as CommonException with fixed message
 * texts. Also checks the size, rate and time formatters, the string helpers, Set, Singleton and
 * the process lookup. Both tests pin the culture to en-US so that the expected decimal texts don't
 * depend on the machine's settings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using CommonTools;
using Cyleno.Common;
using Xunit;

namespace Tests.Cyleno
{
    public class CommonToolsTests
    {
        /// <summary>
        /// Runs a check that must fail and returns its CommonException's message, so each assertion
        /// compares just the text.
        /// </summary>
        private static string Message(Action check)
        {
            return Assert.Throws<CommonException>(check).Message;
        }

        [Fact]
        public void ValidatorThrowsCommonExceptionWithItsMessages()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Length bounds are inclusive: five characters pass with a maximum of 5, and an empty
            // string fails the minimum of 1.
            CCommonValidator.ValidateLength("Name", "abcde", 1, 5);
            Assert.Equal("Name is too short", Message(() => CCommonValidator.ValidateLength("Name", "", 1, 5)));
            Assert.Equal("Name is too long", Message(() => CCommonValidator.ValidateLength("Name", "abcdef", 1, 5)));
            Assert.Equal("Path contains invalid symbols", Message(() => CCommonValidator.ValidateSymbols("Path", "a|b", new[] { '*', '|' })));
            // A range whose start equals its end passes. A start above its end is refused and
            // named in the message as start:end.
            CCommonValidator.ValidatePortRange(80, 80);
            Assert.Equal("Invalid port range 81:80", Message(() => CCommonValidator.ValidatePortRange(81, 80)));
            // Addresses may be separated by semicolons, commas or spaces. An address that isn't in
            // address form is quoted in the message.
            CCommonValidator.ValidateEmailAddress("a@b; c.d@e-f.g, x_y@z");
            Assert.Equal("The specified string \"name+tag@host\" is not in the form required for an e-mail address",
                Message(() => CCommonValidator.ValidateEmailAddress("a@b name+tag@host")));
            // A string holding only separators is refused, and it is quoted whole in the message.
            Assert.Contains("\" ;\"", Message(() => CCommonValidator.ValidateEmailAddress(" ;")));
            // Free space equal to the need passes. With 3221225472 and 1073741824, the message
            // gives their difference, 2147483648 bytes, as 2.00 GB.
            CCommonValidator.CheckFreeSpace(1024, 1024);
            Assert.Equal("There is not enough free space. You need an additional 2.00 GB.",
                Message(() => CCommonValidator.CheckFreeSpace(3221225472, 1073741824)));
        }

        [Fact]
        public void HelpersFormatCompareAndCollect()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal("512.00 KB", CHumanReadable.FormatSize(512 * 1024));
            Assert.Equal("1.50 MB", CHumanReadable.FormatSize(1.5 * 1024 * 1024));
            // Rates are printed without decimals: 2.2 GB/s comes out as "2 GB/s".
            Assert.Equal("2 GB/s", CHumanReadable.FormatRate(2.2 * 1024 * 1024 * 1024));
            Assert.Equal("1.234.567", CHumanReadable.FormatWithSeparator(1234567, "."));
            // Below 1024 KB the value stays in K. 1536 KB is 1536 / 1024 = 1.5, shown as 1.5M.
            Assert.Equal("1023K", CHumanReadable.FormatKBytes(1023));
            Assert.Equal("1.5M", CHumanReadable.FormatKBytes(1536));
            // The day part of 1 day 1:02:03 is dropped, leaving 01:02:03.
            Assert.Equal("01:02:03", CHumanReadable.FormatTimeSpan(new TimeSpan(1, 1, 2, 3)));
            Assert.Equal("1 of 3 (1.00 KB)", CHumanReadable.FormatFilesRemained(1, 3, 1024));
            // Substring cuts a string to at most the given length and returns a shorter string
            // unchanged.
            Assert.Equal("abc", StringEx.Substring("abcdef", 3));
            Assert.Equal("ab", StringEx.Substring("ab", 3));
            // TRUE in capitals and "1" both count as true. "yes" and null count as false.
            Assert.True(StringHelper.TreatAsBool("TRUE") && StringHelper.TreatAsBool("1"));
            Assert.False(StringHelper.TreatAsBool("yes") || StringHelper.TreatAsBool(null));

            Set<string> set = new Set<string>();
            // The duplicate "a" is ignored, so the set holds two items.
            set.AddRange(new[] { "a", "b", "a" });
            Assert.Equal(2, set.Count);
            Assert.True(set.Remove("a") && !set.Exist("a"));
            Assert.Equal(new[] { "b" }, set.ToArray());

            Singleton<Set<int>> single = new Singleton<Set<int>>();
            Assert.Same(single.Instance, single.Instance);
            // A process id that matches no process gives null rather than an exception.
            Assert.Null(ProcessEx.FindProcessById(-1));
            Assert.NotNull(ProcessEx.FindProcessById(System.Diagnostics.Process.GetCurrentProcess().Id));
        }
    }
}
