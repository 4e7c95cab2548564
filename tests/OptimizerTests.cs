/*
 * Tests the optimizer by replaying its output into a real binary writer and comparing those bytes
 * with the bytes of a direct feed. Instructions go in through GetInputExchanger, Optimize passes
 * them on, and Encode turns what reaches the writer into code. The tests cover RemoveNop, the
 * language level check with its property, and error reports.
 */
using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer;
using Siemens.Welrator.Lang.PlusOptimizer.Interop;
using Xunit;

namespace Siemens.Welrator.Lang.Tests
{
    public class OptimizerTests : IDisposable
    {
        private readonly Factory m_Factory = new Factory();
        private readonly IMC7PlusOptimizer m_Optimizer = new MC7PlusOptimizerFactory().CreateMC7PlusOptimizer();

        public void Dispose()
        {
            m_Optimizer.Dispose();
        }

        private static void Begin(IMC7plusExchange2 exchange, int uid, PlusOperator plusOperator)
        {
            // Every instruction gets the same condition and flags, so only the uid and the
            // operator vary.
            exchange.BeginInstruction(uid, plusOperator, PlusCondition.IfTrue, true, false, true, false, false, true);
        }

        /// <summary>
        /// Feeds a few instructions with operands of every kind, and a Nop among them if asked.
        /// </summary>
        private static void Feed(IMC7plusExchange2 exchange, bool withNop)
        {
            Begin(exchange, 1, PlusOperator.Load);
            exchange.AddType(PlusType.Int);
            exchange.AddDirectArea(1, Area.Memory, 8);
            // Without the Nop, the feed is the expected result of the RemoveNop pass.
            if (withNop)
            {
                Begin(exchange, 2, PlusOperator.Nop);
                exchange.AddType(PlusType.DInt);
            }
            Begin(exchange, 3, PlusOperator.Add);
            // The constant fills all 64 bits of the ulong.
            exchange.AddImmediate(3, PlusType.Int, 0x1122334455667788);
            exchange.AddImmediateLong(3, PlusType.String, new byte[] { 1, 2, 3 });
            exchange.AddIndirect(3, true, false, Scope.Local, 2, 16);
            Begin(exchange, 4, PlusOperator.Transfer);
            exchange.AddDirectNative(4, Scope.Global, Location.Slot32, 6);
            exchange.AddDirectDB(4, Area.DB, 5, 12);
            exchange.AddIndirect(4, false, true, Scope.Global, 1, Scope.Local, Location.Slot8, 3);
        }

        private byte[] Encode(Action<IMC7plusExchange2> feed)
        {
            var code = new MemoryStream();
            // A fresh table for each Encode keeps the long immediate offsets equal between the
            // runs being compared.
            using var table = m_Factory.CreateImmediateLongTable();
            // Disposing the writer emits its last open instruction before the bytes are taken.
            using (var writer = m_Factory.CreateMC7plusBinaryWriter(code, table))
            {
                feed(writer);
            }
            return code.ToArray();
        }

        [Fact]
        public void OptimizeReplaysTheInstructionsIntoTheBinaryWriterWithoutNops()
        {
            Feed(m_Optimizer.GetInputExchanger(), true);

            // A null pass list applies RemoveNop.
            var optimized = Encode(writer => m_Optimizer.Optimize(writer, null));

            Assert.Equal(Encode(writer => Feed(writer, false)), optimized);
            // The first Optimize used up the fed instructions, so a second one writes nothing.
            Assert.Empty(Encode(writer => m_Optimizer.Optimize(writer, null)));
        }

        [Fact]
        public void OptimizeKeepsNopsWhenTheirPassIsNotListed()
        {
            Feed(m_Optimizer.GetInputExchanger(), true);

            // An empty list runs no pass, so the Nop is kept.
            var optimized = Encode(writer => m_Optimizer.Optimize(writer, new MC7PlusOptimization[0]));

            Assert.Equal(Encode(writer => Feed(writer, true)), optimized);
        }

        [Fact]
        public void OptimizeRefusesOperatorsAboveTheLanguageLevelUntilItIsRaised()
        {
            Begin(m_Optimizer.GetInputExchanger(), 1, PlusOperator.Load);
            Begin(m_Optimizer.GetInputExchanger(), 7, PlusOperator.Swap);

            // Swap needs level 12, which is above the default, so Optimize throws; the parameters
            // are Swap's uid 7 and that level.
            var error = Assert.Throws<ExpectedErrorException>(() => Encode(writer => m_Optimizer.Optimize(writer, null)));
            Assert.Equal(ExpectedErrorException.Kind.SLICE, error.ErrorKind);
            Assert.Equal(new[] { "7", "12" }, error.Parameters);

            // SetProperty returns true for a known name. The failed run kept its input, so the
            // retry encodes both instructions in 6 bytes.
            Assert.True(m_Optimizer.SetProperty("instructions/languagelevel", "12"));
            Assert.Equal(6, Encode(writer => m_Optimizer.Optimize(writer, null)).Length);
        }

        [Fact]
        public void OptimizerReportsBadPropertiesAndOperandsBeforeAnInstruction()
        {
            // An unknown property name gives false rather than an exception.
            Assert.False(m_Optimizer.SetProperty("unknown/name", "1"));
            // An operand before any BeginInstruction is an MC7plusException.
            Assert.Throws<MC7plusException>(() => m_Optimizer.GetInputExchanger().AddType(PlusType.Int));

            // With only the range minimum set, Optimize throws InvalidOperationException; adding a
            // maximum of 8, below the minimum of 9, makes it throw MC7plusException instead.
            m_Optimizer.SetProperty("dbnumberdynrange/min", "9");
            Assert.Throws<InvalidOperationException>(() => Encode(writer => m_Optimizer.Optimize(writer, null)));
            m_Optimizer.SetProperty("dbnumberdynrange/max", "8");
            Assert.Throws<MC7plusException>(() => Encode(writer => m_Optimizer.Optimize(writer, null)));
        }
    }
}
