/*
 * Tests Polynomial in x. Each term pairs a power, a log flag and a coefficient, meaning c·x^power,
 * multiplied by log x when the flag is set. P turns tuples into the constructor's term list. The
 * tests cover text output, merging of like terms, evaluation, integration, power shifting,
 * arithmetic by a number and order-independent equality.
 */
using EoS.PolynomialModel.Math;
using System;
using Xunit;

namespace Security.Tests
{
    public class PolynomialTests
    {
        private static Polynomial P(params (double power, bool log, double c)[] terms)
        {
            var list = new Tuple<double, bool, double>[terms.Length];
            for (int i = 0; i < terms.Length; i++)
            {
                list[i] = Tuple.Create(terms[i].power, terms[i].log, terms[i].c);
            }
            return new Polynomial("x", list);
        }

        [Fact]
        public void ToStringWritesEachTermForm()
        {
            Assert.Equal("1", P((0, false, 1)).ToString());
            Assert.Equal("1 / x", P((-1, false, 1)).ToString());
            Assert.Equal("log x", P((0, true, 1)).ToString());
            // Negative powers print as division, with the log factor in the numerator.
            Assert.Equal("2 log x / x^3", P((-3, true, 2)).ToString());
            Assert.Equal("2 x^2 log x", P((2, true, 2)).ToString());
            // A polynomial with no terms prints as 0.
            Assert.Equal("0", P().ToString());
        }

        [Fact]
        public void ToStringOrdersHighestPowerFirstWithSigns()
        {
            // Terms print from the highest power down, and a later negative coefficient is written
            // as " - " followed by its magnitude.
            Assert.Equal("-2 x^2 + 3 - 1 / x", P((-1, false, -1), (0, false, 3), (2, false, -2)).ToString());
        }

        [Fact]
        public void ConstructorAddsLikeTermsAndDropsZeros()
        {
            // Like terms share both power and log flag. 1 + 2 gives 3 x^2, while 4 − 4 cancels and
            // the term is dropped.
            Assert.Equal("3 x^2", P((2, false, 1), (1, false, 4), (2, false, 2), (1, false, -4)).ToString());
        }

        [Fact]
        public void EvaluateSumsPowerAndLogTerms()
        {
            // 3 x^2 + 1 / x + 2 x log x at x = e
            var p = P((2, false, 3), (-1, false, 1), (1, true, 2));
            Assert.Equal(3 * Math.E * Math.E + 1 / Math.E + 2 * Math.E, p.Evaluate(Math.E), 12);
        }

        /// <summary>
        /// 3x² over 1..2 gives 8 − 1 = 7, and 1/x over 1..e gives log e = 1. x log x over 1..e
        /// gives x²(2 log x − 1)/4, which is e²/4 + 1/4.
        /// </summary>
        [Theory]
        [InlineData(2.0, false, 3.0, 1.0, 2.0, 7.0)]
        [InlineData(-1.0, false, 1.0, 1.0, Math.E, 1.0)]
        [InlineData(1.0, true, 1.0, 1.0, Math.E, (Math.E * Math.E + 1) / 4)]
        public void DefiniteIntegralOfSingleTerms(double power, bool log, double c, double x0, double x1, double expected)
        {
            Assert.Equal(expected, P((power, log, c)).DefiniteIntegral(x0, x1), 12);
        }

        [Fact]
        public void IntegrateGivesAntiderivativeAndMergesTerms()
        {
            // x log x + x/2 integrates to x^2 log x / 2 - x^2 / 4 + x^2 / 4 = x^2 log x / 2
            Assert.Equal(P((2, true, 0.5)), P((1, true, 1), (1, false, 0.5)).Integrate());
            // 3/x integrates to 3 log x, which is power 0 with the log flag, and 3x² integrates to
            // x³.
            Assert.Equal(P((0, true, 3), (3, false, 1)), P((-1, false, 3), (2, false, 3)).Integrate());
        }

        [Fact]
        public void IntegrateOfLogOverXThrows()
        {
            // log x / x has the antiderivative (log x)²/2, which no term of this form can express,
            // and Integrate throws.
            Assert.Throws<InvalidOperationException>(() => P((-1, true, 1)).Integrate());
        }

        [Fact]
        public void ShiftPowerMovesEveryPower()
        {
            // ShiftPower adds to every power and keeps the coefficients and log flags.
            Assert.Equal(P((1, false, 3), (-2, true, 2)), P((2, false, 3), (-1, true, 2)).ShiftPower(-1));
        }

        [Fact]
        public void NegateScaleAndDivideChangeCoefficients()
        {
            var p = P((2, false, 3), (0, true, -1));
            Assert.Equal(P((2, false, -3), (0, true, 1)), -p);
            Assert.Equal(P((2, false, 6), (0, true, -2)), p * 2);
            Assert.Equal(P((2, false, 1.5), (0, true, -0.5)), p / 2);
        }

        [Fact]
        public void EqualityAndHashFollowTerms()
        {
            // Equality ignores term order and gives matching hashes. It is false when a term is
            // missing, a log flag or coefficient differs, or the other object is a string.
            var a = P((2, false, 3), (0, true, 1));
            var b = P((0, true, 1), (2, false, 3));
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(P((2, false, 3))));
            Assert.False(P((2, false, 3)).Equals(a));
            Assert.False(a.Equals(P((2, true, 3), (0, true, 1))));
            Assert.False(a.Equals(P((2, false, 3), (0, true, 2))));
            Assert.False(a.Equals("3 x^2 + log x"));
        }
    }
}
