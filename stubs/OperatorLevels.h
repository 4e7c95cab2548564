/*
 * Part of the stand-ins of the two native libraries (see MC7Codegenerator.c and PlusOptimizer.c):
 * the language level of each operator, by its number in PlusOperator (part 001,
 * src/CodeGenPlus/DOLExternal/MC7plus/PlusOperator.cs). The base operators are of level 10;
 * an operator that this table doesn't know counts as a base one.
 */
#ifndef OPERATOR_LEVELS_H
#define OPERATOR_LEVELS_H

#include <stdint.h>

#define OPERATOR_NOP 0

static const int32_t c_OperatorLevels[] =
{
    10, /* Nop */
    10, /* Load */
    10, /* Transfer */
    10, /* Add */
    12  /* Swap */
};

static int32_t OperatorLevel(int32_t plusOperator)
{
    if (plusOperator < 0 || plusOperator >= (int32_t)(sizeof c_OperatorLevels / sizeof c_OperatorLevels[0]))
    {
        return 10;
    }
    return c_OperatorLevels[plusOperator];
}

#endif
