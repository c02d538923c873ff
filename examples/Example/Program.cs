ByteStringExample.Run();
CryptographyExample.Run();
PhaseExample.Run();
PolynomialExample.Run();
PlottingExample.Run();
