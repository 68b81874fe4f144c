/*
 * Calls InputSimData's private number check directly on a screen object that never ran its
 * lifecycle, so no app process is needed. Verify plants an EditText in the private field by
 * reflection, because the check writes the number it settles on there, and returns the result
 * together with that text.
 */
using System.Reflection;
using Android.App;
using Android.Widget;
using Xunit;

namespace SIMRegister.Tests
{
    /// <summary>InputSimData's number rules, each operator's, called as its save and submit call them.</summary>
    public class NumberRulesTests
    {
        static (bool ok, string field) Verify(TELCOMNAME telco, string number)
        {
            var screen = new InputSimData { telcomName = telco };
            var field = new EditText(Application.Context);
            typeof(InputSimData).GetField("editPhonenumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, field);
            var ok = (bool)typeof(InputSimData).GetMethod("verifyPhoneNumber", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { number });
            return (ok, field.Text);
        }

        [Theory]
        [InlineData(TELCOMNAME.TELCOMNAME_ETL, "2", "9")]
        [InlineData(TELCOMNAME.TELCOMNAME_BEELINE, "7", "2")]
        [InlineData(TELCOMNAME.TELCOMNAME_UNITEL, "9", "5")]
        [InlineData(TELCOMNAME.TELCOMNAME_LAOTELCOM, "5", "7")]
        public void EachOperatorAcceptsItsOwnNumbersInEveryForm(TELCOMNAME telco, string d, string other)
        {
            // Each typed form normalises to 020 with eight digits or 030 with seven, e.g. "+856 20
            // 2234 5678" becomes "020 22345678" for ETL.
            foreach (var (typed, normal) in new[]
            {
                ($"020 {d}234 5678", $"020 {d}2345678"),
                ($"020.{d}234.5678", $"020 {d}2345678"),
                ($"20{d}2345678", $"020 {d}2345678"),
                ($"030{d}234567", $"030 {d}234567"),
                ($"30{d}234567", $"030 {d}234567"),
                ($"{d}2345678", $"020 {d}2345678"),
                ($"{d}234567", $"030 {d}234567"),
                ($"+856 20 {d}234 5678", $"020 {d}2345678"),
            })
                Assert.Equal((true, normal), Verify(telco, typed));

            // Another operator's leading digit is refused, yet the field still gets the number
            // with spaces removed and none put back, e.g. "02092345678" for ETL.
            Assert.Equal((false, $"020{other}2345678"), Verify(telco, $"020 {other}234 5678"));
        }

        [Theory]
        [InlineData("020 2234567A")]
        [InlineData("0202234567890")]
        [InlineData("")]
        public void WhatIsNoNumberIsRefused(string typed)
        {
            // Refused: a letter in the number, thirteen digits, and nothing at all.
            Assert.False(Verify(TELCOMNAME.TELCOMNAME_ETL, typed).ok);
        }
    }
}
