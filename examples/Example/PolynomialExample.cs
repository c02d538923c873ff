/*
 * Builds a three-term heat-capacity polynomial from (exponent, flag, coefficient) tuples, then
 * prints it, a value and an integral.
 */
using EoS.PolynomialModel.Math;
using System;

internal static class PolynomialExample
{
    internal static void Run()
    {
        // Heat capacity cp(T) = a + b T + c / T^2, in J/(mol K).
        var cp = new Polynomial("T", new[]
        {
            Tuple.Create(0.0, false, 28.0),
            Tuple.Create(1.0, false, 4.0e-3),
            Tuple.Create(-2.0, false, -1.5e5),
        });
        Console.WriteLine("cp(T) = " + cp);
        // At T = 1000: 28 + 4 − 0.15 = 31.85.
        Console.WriteLine("cp(1000) = " + cp.Evaluate(1000.0));
        Console.WriteLine("integral of cp from 298.15 to 1000 = " + cp.DefiniteIntegral(298.15, 1000.0));
    }
}
