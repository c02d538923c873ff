// Top-level statements run every example once, in this order.
ByteStringExample.Run();
CryptographyExample.Run();
FormulaExample.Run();
PhaseExample.Run();
PolynomialExample.Run();
PlottingExample.Run();
