ByteStringExample.Run();
