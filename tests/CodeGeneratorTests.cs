/*
 * Checks the factory's code generation parts byte for byte: how the binary writer encodes
 * instructions and when it emits them, its argument checks, how the immediate-long table aligns
 * and reuses bytes, how the detector keeps its maximum, and what optimization info writes. Any
 * change in an encoding shows as a byte mismatch.
 */
using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Xunit;

namespace Siemens.Welrator.Lang.Tests
{
    public class CodeGeneratorTests
    {
        private readonly Factory m_Factory = new Factory();

        [Fact]
        public void BinaryWriterEncodesInstructionsAndStoresLongImmediates()
        {
            var code = new MemoryStream();
            var table = m_Factory.CreateImmediateLongTable();
            // Puts one byte in the table first, so the writer's long immediate is appended after
            // it in the table output.
            table.Add(new byte[] { 9 }, 1);
            var writer = m_Factory.CreateMC7plusBinaryWriter(code, table);

            writer.BeginInstruction(1, PlusOperator.Load, PlusCondition.IfTrue, true, false, false, true, false, true);
            writer.AddType(PlusType.DInt);
            writer.AddDirectNative(1, Scope.Global, Location.Slot16, 7);
            writer.AddImmediateLong(1, PlusType.String, new byte[] { 0xAA, 0xBB });
            // SAC is still 0 because the first instruction stays open until the next one begins.
            Assert.Equal(0u, writer.GetCurrentSAC());

            writer.BeginInstruction(2, PlusOperator.Transfer, PlusCondition.Always, false, true, false, false, false, false);
            // Beginning instruction 2 emits instruction 1, which takes 21 bytes, so SAC is now 21.
            Assert.Equal(21u, writer.GetCurrentSAC());
            writer.AddDirectDB(2, Area.DB, -2, 0x0102);
            writer.AddIndirect(2, true, false, Scope.Global, 3, Scope.Local, Location.Register, 4);
            // The code still holds only instruction 1; the operands added to instruction 2 wait in
            // the writer.
            Assert.Equal(21, code.Length);
            // Disposing emits the open instruction, so the code is checked only after this call.
            writer.Dispose();

            Assert.Equal(new byte[]
            {
                1, 1, 0b101001, 1, 1, 2, 1, 2, 7, 0, 0, 0, 6, 1, 0, 0, 0, 2, 0, 0, 0,
                2, 0, 0b10, 4, 1, 0xFE, 0xFF, 0xFF, 0xFF, 2, 1, 0, 0, 8, 1, 1, 3, 0, 0, 0, 0, 4, 0, 0, 0
            }, code.ToArray());
            var tableBytes = new MemoryStream();
            table.Write(tableBytes);
            // The long immediate's bytes appear here after the first byte, and not in the code
            // stream.
            Assert.Equal(new byte[] { 9, 0xAA, 0xBB }, tableBytes.ToArray());
            table.Dispose();
        }

        [Fact]
        public void BinaryWriterRefusesMissingOutputOrTable()
        {
            using var table = m_Factory.CreateImmediateLongTable();
            // Both the code stream and the table are required.
            Assert.Throws<ArgumentNullException>(() => m_Factory.CreateMC7plusBinaryWriter(null, table));
            Assert.Throws<ArgumentNullException>(() => m_Factory.CreateMC7plusBinaryWriter(new MemoryStream(), null));
        }

        [Fact]
        public void ImmediateLongTablePadsAndFindsBytesAfterTheSearchPoint()
        {
            using var table = m_Factory.CreateImmediateLongTable();
            // Three bytes with alignment 1 go at offset 0.
            Assert.Equal(0u, table.Add(new byte[] { 1, 2, 3 }, 1));
            // Alignment 4 pads offset 3 up to 4; the written output shows a zero there.
            Assert.Equal(4u, table.Add(new byte[] { 4, 5 }, 4));
            // From here on, bytes before offset 6 are not reused, as the add of 4 and 5 below
            // shows.
            table.SetSearchPoint();
            Assert.Equal(6u, table.Add(new byte[] { 7, 8 }, 2));
            // The same two bytes again are found at 6 and not appended.
            Assert.Equal(6u, table.Add(new byte[] { 7, 8 }, 2));
            // The bytes 4 and 5 sit at offset 4, before the search point, so they are appended at
            // 8 instead.
            Assert.Equal(8u, table.Add(new byte[] { 4, 5 }, 2));
            // Byte 8 is appended rather than found at 7; alignment 4 moves it from 10 to 12, and
            // zeros fill the gap.
            Assert.Equal(12u, table.Add(new byte[] { 8 }, 4));

            var output = new MemoryStream();
            table.Write(output);
            Assert.Equal(new byte[] { 1, 2, 3, 0, 4, 5, 7, 8, 4, 5, 0, 0, 8 }, output.ToArray());
        }

        [Fact]
        public void ImmediateLongTableRefusesZeroAlignmentAndNull()
        {
            using var table = m_Factory.CreateImmediateLongTable();
            // A zero alignment is an ArgumentException and a null array is an
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => table.Add(new byte[] { 1 }, 0));
            Assert.Throws<ArgumentNullException>(() => table.Add(null, 1));
        }

        [Fact]
        public void LanguageLevelDetectorKeepsTheHighestLevel()
        {
            using var detector = m_Factory.CreateMc7PlusUsedLanguageLevelDetector();
            Assert.Equal(0, detector.HighestLanguageLevel);
            detector.BeginInstruction(1, PlusOperator.Load, PlusCondition.Always, false, false, false, false, false, false);
            detector.AddImmediate(1, PlusType.Int, 5);
            // After the Load instruction and its immediate the level is 10.
            Assert.Equal(10, detector.HighestLanguageLevel);
            detector.BeginInstruction(2, PlusOperator.Swap, PlusCondition.Always, false, false, false, false, false, false);
            detector.BeginInstruction(3, PlusOperator.Nop, PlusCondition.Always, false, false, false, false, false, false);
            // Swap raises it to 12, and the later Nop doesn't lower it.
            Assert.Equal(12, detector.HighestLanguageLevel);
        }

        [Fact]
        public void OptimizationInfoWritesItsValuesAndRecordsInOrder()
        {
            // These four bytes open the written output.
            var info = m_Factory.CreateOptimizationInfo(1, 2, 3, 4);
            var lifeTimes = info.GetLifeTimes();
            var fragments = info.GetIndependentFragments();
            var attributes = info.GetSingleAttributes();
            var arrayLength = info.GetArrayLength();

            // The output shows each exchanger's records in the order they were made, after the
            // four opening bytes.
            lifeTimes.Slot(LifeTimes.Kind.Write, LifeTimes.Location.Static, 5);
            fragments.BeginParallel(2);
            fragments.TISHint(0x0100, true, false);
            fragments.EndParallel();
            attributes.AddByteArrayAttribute(7, new byte[] { 0xAB });
            // A negative element count is accepted and written.
            arrayLength.AddArrayElementCount(8, -1);

            var output = new MemoryStream();
            info.Write(output);
            // Disposing after Write still leaves the exchangers usable, as the call at the end
            // shows.
            info.Dispose();
            Assert.Equal(new byte[]
            {
                1, 2, 3, 4, 1, 1, 1, 5, 0, 0, 0, 3, 2, 0, 0, 0, 9, 0, 1, 0, 0, 1, 0, 5,
                13, 7, 0, 0, 0, 1, 0, 0, 0, 0xAB, 14, 8, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF
            }, output.ToArray());
            // The exchangers outlive their info: their native instances hold a reference to it.
            lifeTimes.AddressRange(LifeTimes.Kind.Read, LifeTimes.Location.Temp, 1, 2, 3);
        }
    }
}
