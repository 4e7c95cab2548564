// Does the part of the compiler program that loads both libraries, on the stand-ins in stubs/:
// optimizes a few instructions into the binary writer, asks the language level, records a little
// optimization info, then MACs the code and writes it through a CSI stream.
using System;
using System.IO;
using System.Text;
using Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.PlusOptimizer.Interop;

// The key keeper and the optimizer are using declarations, so they are disposed when the top-level
// program ends.
var factory = new Factory();
using var keyKeeper = new KeyKeeper();
using var optimizer = new MC7PlusOptimizerFactory().CreateMC7PlusOptimizer();

void Print(string name, byte[] bytes) => Console.WriteLine($"{name}: {Convert.ToHexString(bytes)}");

// Sends four instructions, the second a Nop, with each operand carrying its instruction's uid; the
// optimizer and the detector both get this same feed.
void Feed(IMC7plusExchange2 exchange)
{
    exchange.BeginInstruction(1, PlusOperator.Load, PlusCondition.Always, false, false, false, false, false, false);
    exchange.AddDirectArea(1, Area.Memory, 4);
    exchange.BeginInstruction(2, PlusOperator.Nop, PlusCondition.Always, false, false, false, false, false, false);
    exchange.BeginInstruction(3, PlusOperator.Add, PlusCondition.Always, false, false, false, false, false, false);
    exchange.AddImmediate(3, PlusType.Int, 5);
    exchange.BeginInstruction(4, PlusOperator.Transfer, PlusCondition.IfTrue, true, false, false, true, false, false);
    exchange.AddImmediateLong(4, PlusType.String, Encoding.ASCII.GetBytes("hello"));
}

// Feeding the optimizer and then replaying into the writer lets the null pass list apply
// RemoveNop, so instruction 2 never reaches the code.
Feed(optimizer.GetInputExchanger());
var code = new MemoryStream();
using var table = factory.CreateImmediateLongTable();
// The writer must be disposed before the code is read, because it writes its last open instruction
// only then.
using (var writer = factory.CreateMC7plusBinaryWriter(code, table))
{
    optimizer.Optimize(writer, null);
}
Print("code", code.ToArray());
var tableBytes = new MemoryStream();
// The string bytes of instruction 4 land in this table rather than in the code, so the table is
// written out on its own.
table.Write(tableBytes);
Print("immediate-long table", tableBytes.ToArray());

using (var detector = factory.CreateMc7PlusUsedLanguageLevelDetector())
{
    // The detector gets the raw feed, Nop included, not the optimized code.
    Feed(detector);
    Console.WriteLine($"language level: {detector.HighestLanguageLevel}");
}

using (var info = factory.CreateOptimizationInfo(1, 0, 0, 0))
{
    // Marks temp slot 0 as written from address 0 up to the code's length.
    info.GetLifeTimes().AddressRange(LifeTimes.Kind.Write, LifeTimes.Location.Temp, 0, 0, (uint)code.Length);
    info.GetSingleAttributes().AddIntAttribute(1, 42);
    var infoBytes = new MemoryStream();
    info.Write(infoBytes);
    Print("optimization info", infoBytes.ToArray());
}

// The public key handle is needed next to derive the target key from the seed.
var publicId = keyKeeper.AddKey(Encoding.ASCII.GetBytes("public key"));
var targetId = keyKeeper.GenKey(Encoding.ASCII.GetBytes("target seed"), publicId);
byte[] mac;
using (var calculator = factory.CreateMacCalculator())
{
    mac = calculator.CalcMac(new TargetInfo { PublicId = publicId, TargetId = targetId }, code.ToArray());
}
Print("MAC", mac);

var csi = new MemoryStream();
// With mode 1 and the 16-byte MAC, the stream takes that MAC as its tag and encrypts the code into
// csi.
using (var stream = factory.CreateCsiStream(csi, publicId, targetId, 1, mac))
{
    stream.Write(code.ToArray(), 0, (int)code.Length);
    Print("CSI tag", stream.GetMac());
}
Print("CSI stream", csi.ToArray());
