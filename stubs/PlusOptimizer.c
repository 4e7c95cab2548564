/*
 * Stand-in for Siemens.Welrator.Lang.PlusOptimizer.native.dll, the native optimizer library that
 * part 002's NativeApi binds to. The real optimizer can't be had and would outgrow all its
 * callers: this plain replacement in C has the entry points that NativeApi declares, and
 * stubs/Stubs.targets builds it beside the programs that load part 002.
 *
 * - An InstructionsSink records the instructions it is given: uid, operator, condition, the six
 *   flags, then the operands in call order with their fields (a long immediate's bytes copied).
 *   An operand before any instruction is reported through the exception callback and not
 *   recorded.
 * - The optimizer keeps the DB number range (min above max is reported through the exception
 *   callback), the language level and the subset. It has no property of its own:
 *   MC7PlusOptimizerSetProperty answers false to every name.
 * - MC7PlusOptimizerOptimize refuses an instruction whose operator's language level
 *   (OperatorLevels.h) is above the level kept, through the expected-exception callback, with the
 *   instruction's uid and the operator's level as parameters, and sends nothing. Otherwise it
 *   sends the recorded instructions through the callbacks in order and empties the sink. Its one
 *   pass, RemoveNop, leaves out the instructions whose operator is Nop when the caller enables it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "Instance.h"
#include "OperatorLevels.h"

typedef void (*ExceptionThrownCallback)(const char *exceptionMessage);
typedef const char *(*GetNextParamFn)(void *dataPtr);
typedef void (*ExpectedExceptionThrownCallback)(void *dataPtr, const char *reason, GetNextParamFn getNextParam);

typedef uint8_t (*IsOptimizationEnabledCallback)(const char *optimizationName);
typedef void (*BeginInstructionCallback)(int32_t uid, int32_t plusOperator, int32_t condition, uint8_t condFlag, uint8_t enoFlag, uint8_t stwFlag, uint8_t writeFlag, uint8_t noIntFlag, uint8_t negatedFlag);
typedef void (*AddTypeCallback)(int32_t type);
typedef void (*AddDirectNativeCallback)(int32_t scope, int32_t location, uint32_t slotNr);
typedef void (*AddDirectAreaCallback)(int32_t area, uint32_t offset);
typedef void (*AddDirectDbCallback)(int32_t area, int32_t dbNr, uint32_t offset);
typedef void (*AddImmediateCallback)(int32_t type, uint64_t constant);
typedef void (*AddImmediateLongCallback)(int32_t type, const uint8_t *bytes, uint32_t len);
typedef void (*AddIndirectConstCallback)(int32_t uid, int32_t typeSafeFlag, int32_t grantedFlag, int32_t scope, uint32_t ptrNr, uint32_t offset);
typedef void (*AddIndirectSlotCallback)(int32_t uid, int32_t typeSafeFlag, int32_t grantedFlag, int32_t ptrScope, uint32_t ptrNr, int32_t slotScope, uint32_t slotNr);

enum EntryKind
{
    Begin,
    Type,
    DirectNative,
    DirectArea,
    DirectDb,
    Immediate,
    ImmediateLong,
    IndirectConst,
    IndirectSlot
};

/* A recorded instruction (Begin) or operand: its fields in call order, an immediate's constant
   and a long immediate's bytes. */
typedef struct
{
    enum EntryKind kind;
    int32_t fields[9];
    uint64_t constant;
    uint8_t *bytes;
} Entry;

typedef struct
{
    Instance base;
    ExceptionThrownCallback exceptionThrown;
    Entry *entries;
    size_t count;
    size_t capacity;
} InstructionsSink;

static void Clear(InstructionsSink *sink)
{
    for (size_t i = 0; i < sink->count; i++)
    {
        free(sink->entries[i].bytes);
    }
    sink->count = 0;
}

static void ReleaseInstructionsSink(Instance *self)
{
    InstructionsSink *sink = (InstructionsSink *)self;
    Clear(sink);
    free(sink->entries);
    free(sink);
}

void *CreateInstructionsSink(ExceptionThrownCallback exceptionThrownCallback)
{
    InstructionsSink *sink = NewInstance(sizeof(InstructionsSink), ReleaseInstructionsSink);
    sink->exceptionThrown = exceptionThrownCallback;
    return sink;
}

/* Records an entry with the given fields; an operand before any instruction is reported and
   gives NULL. */
#define RECORD(sink, kind, ...) Record(sink, kind, (const int32_t[9]){ __VA_ARGS__ })

static Entry *Record(InstructionsSink *sink, enum EntryKind kind, const int32_t fields[9])
{
    if (kind != Begin && sink->count == 0)
    {
        sink->exceptionThrown("An operand was added before any instruction was begun");
        return NULL;
    }
    if (sink->count == sink->capacity)
    {
        sink->capacity = sink->capacity * 2 + 16;
        sink->entries = realloc(sink->entries, sink->capacity * sizeof(Entry));
    }
    Entry *entry = &sink->entries[sink->count++];
    entry->kind = kind;
    memcpy(entry->fields, fields, sizeof entry->fields);
    entry->constant = 0;
    entry->bytes = NULL;
    return entry;
}

void InstructionsSinkBeginInstruction(InstructionsSink *sink, int32_t uid, int32_t plusOperator, int32_t condition, int32_t condFlag, int32_t enoFlag, int32_t stwFlag, int32_t writeFlag, int32_t noIntFlag, int32_t negatedFlag)
{
    RECORD(sink, Begin, uid, plusOperator, condition, condFlag != 0, enoFlag != 0, stwFlag != 0, writeFlag != 0, noIntFlag != 0, negatedFlag != 0);
}

void InstructionsSinkAddType(InstructionsSink *sink, int32_t type)
{
    RECORD(sink, Type, type);
}

void InstructionsSinkAddDirectNative(InstructionsSink *sink, int32_t scope, int32_t location, uint32_t slotNr)
{
    RECORD(sink, DirectNative, scope, location, (int32_t)slotNr);
}

void InstructionsSinkAddDirectArea(InstructionsSink *sink, int32_t area, uint32_t offset)
{
    RECORD(sink, DirectArea, area, (int32_t)offset);
}

void InstructionsSinkAddDirectDB(InstructionsSink *sink, int32_t area, int32_t dbNr, uint32_t offset)
{
    RECORD(sink, DirectDb, area, dbNr, (int32_t)offset);
}

void InstructionsSinkAddImmediate(InstructionsSink *sink, int32_t type, uint64_t constant)
{
    Entry *entry = RECORD(sink, Immediate, type);
    if (entry != NULL)
    {
        entry->constant = constant;
    }
}

void InstructionsSinkAddImmediateLong(InstructionsSink *sink, int32_t type, const uint8_t *bytes, uint32_t len)
{
    Entry *entry = RECORD(sink, ImmediateLong, type, (int32_t)len);
    if (entry != NULL)
    {
        /* One byte more, so that even no bytes are sent back as a valid pointer. */
        entry->bytes = malloc((size_t)len + 1);
        memcpy(entry->bytes, bytes, len);
    }
}

void InstructionsSinkAddIndirectConst(InstructionsSink *sink, int32_t uid, int32_t typeSafeFlag, int32_t grantedFlag, int32_t scope, uint32_t ptrNr, uint32_t offset)
{
    RECORD(sink, IndirectConst, uid, typeSafeFlag != 0, grantedFlag != 0, scope, (int32_t)ptrNr, (int32_t)offset);
}

void InstructionsSinkAddIndirectSlot(InstructionsSink *sink, int32_t uid, int32_t typeSafeFlag, int32_t grantedFlag, int32_t ptrScope, uint32_t ptrNr, int32_t slotScope, uint32_t slotNr)
{
    RECORD(sink, IndirectSlot, uid, typeSafeFlag != 0, grantedFlag != 0, ptrScope, (int32_t)ptrNr, slotScope, (int32_t)slotNr);
}

/* Optimizer */

typedef struct
{
    Instance base;
    ExceptionThrownCallback exceptionThrown;
    ExpectedExceptionThrownCallback expectedExceptionThrown;
    uint32_t dbNumberMin;
    uint32_t dbNumberMax;
    uint32_t languageLevel;
    uint32_t subset;
} Optimizer;

void *CreateMC7PlusOptimizer(ExceptionThrownCallback exceptionThrownCallback, ExpectedExceptionThrownCallback expectedExceptionThrownCallback)
{
    Optimizer *optimizer = NewInstance(sizeof(Optimizer), FreeInstance);
    optimizer->exceptionThrown = exceptionThrownCallback;
    optimizer->expectedExceptionThrown = expectedExceptionThrownCallback;
    return optimizer;
}

int32_t MC7PlusOptimizerSetProperty(Optimizer *optimizer, const char *nameString, const char *valueString)
{
    (void)optimizer;
    (void)nameString;
    (void)valueString;
    return 0;
}

void MC7PlusOptimizerSetDynDbRangeProperties(Optimizer *optimizer, uint32_t min, uint32_t max)
{
    if (min > max)
    {
        optimizer->exceptionThrown("dbnumberdynrange/min is above dbnumberdynrange/max");
        return;
    }
    optimizer->dbNumberMin = min;
    optimizer->dbNumberMax = max;
}

void MC7PlusOptimizerSetInstructionsProperties(Optimizer *optimizer, uint32_t languageLevel, uint32_t subset)
{
    optimizer->languageLevel = languageLevel;
    optimizer->subset = subset;
}

/* The parameters of an expected error, handed out one by one until NULL. */
typedef struct
{
    const char *values[3];
    size_t next;
} Parameters;

static const char *NextParameter(void *dataPtr)
{
    Parameters *parameters = dataPtr;
    return parameters->values[parameters->next] == NULL ? NULL : parameters->values[parameters->next++];
}

/* Reports the first instruction whose operator is above the language level; gives 0 if any. */
static int CheckLanguageLevel(Optimizer *optimizer, InstructionsSink *sink)
{
    for (size_t i = 0; i < sink->count; i++)
    {
        const int32_t *fields = sink->entries[i].fields;
        if (sink->entries[i].kind != Begin)
        {
            continue;
        }
        int32_t level = OperatorLevel(fields[1]);
        if ((int64_t)level > (int64_t)optimizer->languageLevel)
        {
            char uid[16];
            char levelText[16];
            snprintf(uid, sizeof uid, "%d", fields[0]);
            snprintf(levelText, sizeof levelText, "%d", level);
            Parameters parameters = { { uid, levelText, NULL }, 0 };
            optimizer->expectedExceptionThrown(&parameters, "The instruction's operator is of a language level above the one allowed", NextParameter);
            return 0;
        }
    }
    return 1;
}

void MC7PlusOptimizerOptimize(Optimizer *optimizer,
                              InstructionsSink *instructionsSink,
                              IsOptimizationEnabledCallback isOptimizationEnabledCallback,
                              BeginInstructionCallback instrCallback,
                              AddTypeCallback typeCallback,
                              AddDirectNativeCallback nativeCallback,
                              AddDirectAreaCallback areaCallback,
                              AddDirectDbCallback dbCallback,
                              AddImmediateCallback immCallback,
                              AddImmediateLongCallback immLongCallback,
                              AddIndirectConstCallback indConstCallback,
                              AddIndirectSlotCallback indSlotCallback)
{
    if (!CheckLanguageLevel(optimizer, instructionsSink))
    {
        return;
    }

    int removeNop = isOptimizationEnabledCallback("RemoveNop") != 0;
    int skipping = 0;
    for (size_t i = 0; i < instructionsSink->count; i++)
    {
        const Entry *entry = &instructionsSink->entries[i];
        const int32_t *f = entry->fields;
        if (entry->kind == Begin)
        {
            skipping = removeNop && f[1] == OPERATOR_NOP;
        }
        if (skipping)
        {
            continue;
        }
        switch (entry->kind)
        {
        case Begin:
            instrCallback(f[0], f[1], f[2], (uint8_t)f[3], (uint8_t)f[4], (uint8_t)f[5], (uint8_t)f[6], (uint8_t)f[7], (uint8_t)f[8]);
            break;
        case Type:
            typeCallback(f[0]);
            break;
        case DirectNative:
            nativeCallback(f[0], f[1], (uint32_t)f[2]);
            break;
        case DirectArea:
            areaCallback(f[0], (uint32_t)f[1]);
            break;
        case DirectDb:
            dbCallback(f[0], f[1], (uint32_t)f[2]);
            break;
        case Immediate:
            immCallback(f[0], entry->constant);
            break;
        case ImmediateLong:
            immLongCallback(f[0], entry->bytes, (uint32_t)f[1]);
            break;
        case IndirectConst:
            indConstCallback(f[0], f[1], f[2], f[3], (uint32_t)f[4], (uint32_t)f[5]);
            break;
        case IndirectSlot:
            indSlotCallback(f[0], f[1], f[2], f[3], (uint32_t)f[4], f[5], (uint32_t)f[6]);
            break;
        }
    }
    Clear(instructionsSink);
}
