/*
 * Carries instructions from a producer to a consumer. The optimizer's input, the binary writer and
 * the language level detector all accept it, so one feed routine can drive any of them.
 */
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	/// <summary>
	/// Receives instructions one by one: BeginInstruction, then the instruction's type and
	/// operands in order.
	/// </summary>
	public interface IMC7plusExchange2
	{
		/// <summary>
		/// The uid ties the instruction to its operands: every operand call with a uid that follows
		/// it passes the same uid.
		/// </summary>
		void BeginInstruction(int uid, PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag, bool noIntFlag, bool negatedFlag);

		void AddType(PlusType type);

		void AddDirectNative(int uid, Scope scope, Location location, uint nr);

		void AddDirectArea(int uid, Area area, uint offset);

		void AddDirectDB(int uid, Area area, int dbNr, uint offset);

		void AddImmediate(int uid, PlusType type, ulong constant);

		void AddImmediateLong(int uid, PlusType type, byte[] bytes);

		/// <summary>
		/// This form ends the pointer operand with an offset; the overload below ends it with a
		/// slot given by scope, location and number.
		/// </summary>
		void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, uint offset);

		void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, Scope slotScope, Location slotLocation, uint slotNr);
	}
}
