/*
 * Turns bytes into a pronounceable string of two-letter syllables and back, each syllable carrying
 * 6 bits through a 64-entry table. encode works in three-byte groups and writes a whole group of
 * zero or 0xFF bytes as the single letter a or o. decode reads tokens with a position-anchored
 * regex, shifts their bits into an accumulator and writes each complete byte, also accepting l and
 * j spellings for r and y syllables. The public properties forward to fields of Bindings.Speak64,
 * whose static constructor builds the table, maps and pattern.
 */
using Microsoft.FSharp.Core;

namespace Zaldaren.ByteString
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Text.RegularExpressions;
  using Microsoft.FSharp.Collections;

  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Speak64
  {
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static string[] Alphabet
    {
      get
      {
        return Bindings.Speak64.AlphabetTable;
      }
    }

    /// <summary>
    /// The decoder's lookup: the 64 table syllables plus la to lu and ja to ju, 74 keys, each alias
    /// giving the index of the r or y syllable with the same vowel.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> ReverseAlphabet
    {
      get
      {
        return Bindings.Speak64.ReverseIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> AlphabetIndex
    {
      get
      {
        return Bindings.Speak64.AlphabetIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithJo
    {
      get
      {
        return Bindings.Speak64.IndexWithJo;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithJi
    {
      get
      {
        return Bindings.Speak64.IndexWithJi;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithJe
    {
      get
      {
        return Bindings.Speak64.IndexWithJe;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithJa
    {
      get
      {
        return Bindings.Speak64.IndexWithJa;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithLu
    {
      get
      {
        return Bindings.Speak64.IndexWithLu;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithLo
    {
      get
      {
        return Bindings.Speak64.IndexWithLo;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithLi
    {
      get
      {
        return Bindings.Speak64.IndexWithLi;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithLe
    {
      get
      {
        return Bindings.Speak64.IndexWithLe;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpMap<string, int> IndexWithLa
    {
      get
      {
        return Bindings.Speak64.IndexWithLa;
      }
    }

    /// <summary>
    /// Positions of the syllables the aliases stand for: ra to ru are 35 to 39 and ya to yo are 54
    /// to 57.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int RaIndex
    {
      get
      {
        return Bindings.Speak64.RaIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int ReIndex
    {
      get
      {
        return Bindings.Speak64.ReIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int RiIndex
    {
      get
      {
        return Bindings.Speak64.RiIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int RoIndex
    {
      get
      {
        return Bindings.Speak64.RoIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int RuIndex
    {
      get
      {
        return Bindings.Speak64.RuIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int YaIndex
    {
      get
      {
        return Bindings.Speak64.YaIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int YeIndex
    {
      get
      {
        return Bindings.Speak64.YeIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int YiIndex
    {
      get
      {
        return Bindings.Speak64.YiIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int YoIndex
    {
      get
      {
        return Bindings.Speak64.YoIndex;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static Regex CodePoint
    {
      get
      {
        return Bindings.Speak64.CodePointPattern;
      }
    }

    /// <summary>
    /// Seq.mapi passes the position first, so the pair is flipped to (syllable, position) and
    /// Map.ofSeq keys the map by syllable.
    /// </summary>
    [Serializable]
    internal sealed class IndexedPairFunc : OptimizedClosures.FSharpFunc<int, string, Tuple<string, int>>
    {
      [DebuggerNonUserCode]
      internal IndexedPairFunc() { }

      public override Tuple<string, int> Invoke(int i, string s)
      {
        return new Tuple<string, int>(s, i);
      }

      internal static readonly Speak64.IndexedPairFunc Instance = new Speak64.IndexedPairFunc();
    }

    /// <summary>
    /// Folds a range of indexes into an int, big-endian: each step shifts the running value up a
    /// byte and ORs in data[i], so bytes 0x01, 0x02, 0x03 give 0x010203.
    /// </summary>
    [Serializable]
    internal sealed class ByteFoldFunc : OptimizedClosures.FSharpFunc<int, int, int>
    {
      public byte[] data;

      [DebuggerNonUserCode]
      internal ByteFoldFunc(byte[] data)
      {
        this.data = data;
      }

      public override int Invoke(int acc, int i)
      {
        return (acc << 8) | data[i];
      }
    }

    /// <summary>
    /// Three bytes at a time: three zero bytes give "a", three 0xFF bytes give "o" and any other
    /// 24 bits four syllables, high bits first. One or two trailing bytes give two or three
    /// syllables whose spare low bits are zero, which the decoder drops.
    /// </summary>
    public static string encode(byte[] data)
    {
      var builder = new System.Text.StringBuilder();
      // Each pass handles one group of up to three bytes; an empty array skips the loop and
      // returns an empty string.
      for (int i = 0; i < data.Length; i += 3)
      {
        int k = Math.Min(3, data.Length - i);
        // The range runs from i to i + k - 1 inclusive, so acc gets the group's k bytes, first
        // byte highest, in at most 24 bits.
        int acc = SeqModule.Fold(new ByteFoldFunc(data), 0, Operators.OperatorIntrinsics.RangeInt32(i, 1, i + k - 1));
        // Only full groups take the shortcuts; a trailing single zero byte still becomes two
        // syllables, "baba".
        if (k == 3 && acc == 0)
          builder.Append('a');
        else if (k == 3 && acc == 0xFFFFFF)
          builder.Append('o');
        else
        {
          // Rounds 8k bits up to whole 6-bit syllables: k = 1 gives 13 / 6 = 2, k = 2 gives 3, and
          // k = 3 gives 29 / 6 = 4.
          int syllables = (8 * k + 5) / 6;
          // Pads with zero low bits to fill the syllables: 4 bits for one byte, 2 for two, none
          // for three. Byte 0x41 becomes 0x410, split into 16 and 16, so encode gives "keke".
          acc <<= 6 * syllables - 8 * k;
          for (int s = syllables - 1; s >= 0; s--)
            builder.Append(Alphabet[(acc >> (6 * s)) & 63]);
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// A FormatException from any unmatched token escapes before ToArray, so no partial array is
    /// returned.
    /// </summary>
    public static byte[] decode(string data)
    {
      var buf = new MemoryStream();
      DecodeSpeakableBytes(data, buf, 0, 0, 0);
      return buf.ToArray();
    }

    /// <summary>
    /// acc collects bits, n counts the low bits of acc not yet written, and i is the read position
    /// in data. Each pass either flushes one byte or consumes one token.
    /// </summary>
    internal static void DecodeSpeakableBytes(string data, MemoryStream buf, int i, int n, int acc)
    {
      while (true)
      {
        // Bytes leave as soon as 8 bits are pending, so n is below 8 when a token is read and at
        // most 31 after a 24-bit one. The byte cast keeps just the 8 bits above the remaining n,
        // so older bits higher in acc never reach the output.
        if (n >= 8)
        {
          n = n - 8;
          buf.WriteByte((byte)(acc >> n));
          continue;
        }

        // Fewer than 8 bits can be left here; for encode's output they are its zero padding and
        // are dropped. "keke" leaves 4 after writing 0x41, and a lone syllable yields no byte.
        if (i >= data.Length)
          return;
        // \G pins the match to position i, so a space, an upper-case letter or any text the
        // pattern rejects at i throws instead of being skipped.
        Match match = Speak64.CodePoint.Match(data, i);
        if (!match.Success)
          throw new FormatException("Invalid speakable encoding");
        string token = match.Value;
        i = i + match.Length;
        if (token == "a")
        {
          // a adds 24 zero bits and o, below, adds 24 one bits: the whole groups of 0x00 or 0xFF
          // bytes that encode shortened to one letter.
          acc <<= 24;
          n = n + 24;
        }
        else if (token == "o")
        {
          acc = (acc << 24) | 0xFFFFFF;
          n = n + 24;
        }
        else
        {
          // Every two-letter match is a key here: the pattern's consonants are the table's plus
          // the l and j aliases, and w takes only a, e, i or o, as in the table.
          acc = (acc << 6) | Speak64.ReverseAlphabet[token];
          n = n + 6;
        }
      }
    }
  }
}

namespace Zaldaren.Bindings
{
  using System;
  using System.Diagnostics;
  using System.Text.RegularExpressions;
  using Microsoft.FSharp.Collections;

  internal static class Speak64
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string[] AlphabetTable;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> ReverseIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> AlphabetIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithJo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithJi;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithJe;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithJa;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithLu;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithLo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithLi;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithLe;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpMap<string, int> IndexWithLa;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int RaIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int ReIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int RiIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int RoIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int RuIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int YaIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int YeIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int YiIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int YoIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Regex CodePointPattern;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int SpareCount;

    /// <summary>
    /// This constructor reads its own fields back through the forwarding properties, so
    /// AlphabetTable must be set before AlphabetIndex, and each index and map before the line that
    /// reads it.
    /// </summary>
    static Speak64()
    {
      // 64 syllables for the 64 values of 6 bits, indexes 0 to 63. wu is absent, and no l or j
      // syllable appears, so encode never writes the aliases.
      AlphabetTable = new string[] {
        "ba", "be", "bi", "bo", "bu", "fa", "fe", "fi", "fo", "fu",
        "ha", "he", "hi", "ho", "hu", "ka", "ke", "ki", "ko", "ku",
        "ma", "me", "mi", "mo", "mu", "na", "ne", "ni", "no", "nu",
        "pa", "pe", "pi", "po", "pu", "ra", "re", "ri", "ro", "ru",
        "sa", "se", "si", "so", "su", "ta", "te", "ti", "to", "tu",
        "wa", "we", "wi", "wo", "ya", "ye", "yi", "yo", "yu", "za",
        "ze", "zi", "zo", "zu" };
      AlphabetIndex = MapModule.OfSeq<string, int>(SeqModule.MapIndexed<string, Tuple<string, int>>(global::Zaldaren.ByteString.Speak64.IndexedPairFunc.Instance, global::Zaldaren.ByteString.Speak64.Alphabet));
      RaIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ra"];
      // FSharpMap.Add returns a new map and leaves the old one intact. AlphabetIndex therefore
      // keeps 64 keys, while each IndexWith map adds one alias to the one before, ending in
      // ReverseIndex with 74.
      IndexWithLa = global::Zaldaren.ByteString.Speak64.AlphabetIndex.Add("la", global::Zaldaren.ByteString.Speak64.RaIndex);
      ReIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["re"];
      IndexWithLe = global::Zaldaren.ByteString.Speak64.IndexWithLa.Add("le", global::Zaldaren.ByteString.Speak64.ReIndex);
      RiIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ri"];
      IndexWithLi = global::Zaldaren.ByteString.Speak64.IndexWithLe.Add("li", global::Zaldaren.ByteString.Speak64.RiIndex);
      RoIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ro"];
      IndexWithLo = global::Zaldaren.ByteString.Speak64.IndexWithLi.Add("lo", global::Zaldaren.ByteString.Speak64.RoIndex);
      RuIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ru"];
      IndexWithLu = global::Zaldaren.ByteString.Speak64.IndexWithLo.Add("lu", global::Zaldaren.ByteString.Speak64.RuIndex);
      YaIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ya"];
      IndexWithJa = global::Zaldaren.ByteString.Speak64.IndexWithLu.Add("ja", global::Zaldaren.ByteString.Speak64.YaIndex);
      YeIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["ye"];
      IndexWithJe = global::Zaldaren.ByteString.Speak64.IndexWithJa.Add("je", global::Zaldaren.ByteString.Speak64.YeIndex);
      YiIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["yi"];
      IndexWithJi = global::Zaldaren.ByteString.Speak64.IndexWithJe.Add("ji", global::Zaldaren.ByteString.Speak64.YiIndex);
      YoIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["yo"];
      IndexWithJo = global::Zaldaren.ByteString.Speak64.IndexWithJi.Add("jo", global::Zaldaren.ByteString.Speak64.YoIndex);
      int yuIndex = global::Zaldaren.ByteString.Speak64.AlphabetIndex["yu"];
      ReverseIndex = global::Zaldaren.ByteString.Speak64.IndexWithJo.Add("ju", yuIndex);
      // Alternatives: a lone a or o, a listed consonant with any vowel, or w with a, e, i or o.
      // Matching is case-sensitive.
      CodePointPattern = new Regex("\\G(?:[ao]|[bfhkmnprlstyjz][aeiou]|w[aeio])");
    }
  }
}
