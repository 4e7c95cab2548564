/*
 * Stand-in for Siemens.Welrator.Lang.MC7Codegenerator.native.dll, the native code generator
 * library that part 001's NativeApi binds to. The real library can't be had: this small
 * replacement in C has the entry points that NativeApi declares and does their work in the
 * plain formats below. stubs/Stubs.targets builds it beside the programs that load part 001.
 *
 * Instances (Instance.h): every handle handed out starts with its release function, which
 * ReleaseInstance calls. The exchangers of an OptimizationInfo hold a reference to it, so
 * the info and its exchangers may be released in any order.
 *
 * Byte formats: numbers are little-endian; an enum or a bool takes one byte, an int or a uint
 * four, a ulong eight.
 * - BinWriter, one instruction: the operator, the condition, the flags (bit 0 cond, 1 eno,
 *   2 stw, 3 write, 4 noInt, 5 negated), then each operand in call order, a kind byte and its
 *   fields:
 *     1 type: type                  2 direct native: scope, location (LocationUm), slot number
 *     3 direct area: area, offset   4 direct DB: area, DB number, offset
 *     5 immediate: the constant     6 immediate long: its offset in the table, its length
 *     7 indirect const: flags (bit 0 type-safe, bit 1 granted), pointer scope, pointer number,
 *       offset
 *     8 indirect slot: flags, pointer scope, pointer number, slot scope, slot number
 * - ImmediateLongTable: the stored bytes in order, each entry after zero bytes that pad the
 *   table to a multiple of its alignment. After SetSearchPoint, bytes that stand in the table
 *   already, at an aligned offset at or after the search point, are found and not stored again.
 * - LanguageLevelDetector: the highest level (OperatorLevels.h) of the operators begun, 0 before
 *   any.
 * - OptimizationInfo.Write: v1..v4, then a record per exchanger call in call order, a kind byte
 *   and the call's arguments:
 *     1 LifeTimes slot: kind, location, slot         2 LifeTimes address range: kind, location,
 *                                                      slot, first address, last address
 *     3 begin parallel: count                        4 begin sequence: count, first, last
 *     5 end parallel                                 6 end sequence
 *     7 group: first, last                           8 long jump: address
 *     9 TIS hint: address, t, r                     10 TIS sequence: first, last
 *    11 boolean attribute: id                       12 int attribute: id, value
 *    13 byte array attribute: id, length, bytes     14 array element count: sac, count
 *
 * Keys, tags, MAC and CSI, with OpenSSL's libcrypto doing the cryptography:
 * - KeyKeeperAddKey copies the key into a new key instance; an empty key gives none (null).
 *   KeyKeeperGenKey makes a new key: HMAC-SHA-256 of the seed under the given key.
 * - A tag is 16 bytes: CreateCsiTagUm copies the given ones (null for any other length),
 *   CreateCsiDefaultTagUm gives 16 zero bytes, CreateCsiRandomTagUm 16 random bytes.
 * - MacCalculatorCalculate sends the first 16 bytes of HMAC-SHA-256 over the data, keyed with
 *   the SHA-256 of the public key's bytes followed by the target key's bytes.
 * - CsiEncoder: AES-128-CBC with PKCS#7 padding; the key is the first 16 bytes of that same
 *   SHA-256, the IV the tag's 16 bytes, both copied when the encoder is created.
 *   CsiEncoderUmEncrypt sends the whole blocks so far, CsiEncoderUmFinalize the rest.
 */
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/rand.h>
#include <stdatomic.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#include "Instance.h"
#include "OperatorLevels.h"

typedef void (*GetByteCallback)(uint8_t value);

typedef struct
{
    uint8_t *data;
    size_t length;
    size_t capacity;
} Buffer;

static void Append(Buffer *buffer, const void *bytes, size_t length)
{
    if (length == 0)
    {
        return;
    }
    if (buffer->length + length > buffer->capacity)
    {
        buffer->capacity = (buffer->length + length) * 2;
        buffer->data = realloc(buffer->data, buffer->capacity);
    }
    memcpy(buffer->data + buffer->length, bytes, length);
    buffer->length += length;
}

static void AppendByte(Buffer *buffer, uint32_t value)
{
    uint8_t byte = (uint8_t)value;
    Append(buffer, &byte, 1);
}

static void AppendUInt32(Buffer *buffer, uint32_t value)
{
    uint8_t bytes[4] = { (uint8_t)value, (uint8_t)(value >> 8), (uint8_t)(value >> 16), (uint8_t)(value >> 24) };
    Append(buffer, bytes, 4);
}

static void AppendUInt64(Buffer *buffer, uint64_t value)
{
    AppendUInt32(buffer, (uint32_t)value);
    AppendUInt32(buffer, (uint32_t)(value >> 32));
}

static void Send(const uint8_t *bytes, size_t length, GetByteCallback callback)
{
    for (size_t i = 0; i < length; i++)
    {
        callback(bytes[i]);
    }
}

/* ImmediateLongTable */

typedef struct
{
    Instance base;
    Buffer bytes;
    int searching;
    size_t searchPoint;
} ImmediateLongTable;

static void ReleaseImmediateLongTable(Instance *self)
{
    free(((ImmediateLongTable *)self)->bytes.data);
    free(self);
}

void *CreateImmediateLongTableUm(void)
{
    return NewInstance(sizeof(ImmediateLongTable), ReleaseImmediateLongTable);
}

uint32_t ImmediateLongTableStore(ImmediateLongTable *table, const uint8_t *buffer, int32_t bufferLength, uint8_t alignment)
{
    size_t length = (size_t)bufferLength;
    size_t offset;

    if (table->searching && length > 0)
    {
        for (offset = (table->searchPoint + alignment - 1) / alignment * alignment; offset + length <= table->bytes.length; offset += alignment)
        {
            if (memcmp(table->bytes.data + offset, buffer, length) == 0)
            {
                return (uint32_t)offset;
            }
        }
    }
    while (table->bytes.length % alignment != 0)
    {
        AppendByte(&table->bytes, 0);
    }
    offset = table->bytes.length;
    Append(&table->bytes, buffer, length);
    return (uint32_t)offset;
}

void ImmediateLongTableSetSearchPoint(ImmediateLongTable *table)
{
    table->searching = 1;
    table->searchPoint = table->bytes.length;
}

void ImmediateLongTableGetBytes(ImmediateLongTable *table, GetByteCallback callback)
{
    Send(table->bytes.data, table->bytes.length, callback);
}

/* BinWriter */

typedef struct
{
    Instance base;
    Buffer bytes;
    ImmediateLongTable *table;
} BinWriter;

static void ReleaseBinWriter(Instance *self)
{
    free(((BinWriter *)self)->bytes.data);
    free(self);
}

void *CreateBinWriterUm(int32_t plusOperator, int32_t condition, int32_t condFlag, int32_t enoFlag, int32_t stwFlag, int32_t writeFlag, int32_t noIntFlag, int32_t negatedFlag, ImmediateLongTable *immLongTableUm)
{
    BinWriter *writer = NewInstance(sizeof(BinWriter), ReleaseBinWriter);
    writer->table = immLongTableUm;
    AppendByte(&writer->bytes, (uint32_t)plusOperator);
    AppendByte(&writer->bytes, (uint32_t)condition);
    AppendByte(&writer->bytes, (condFlag != 0) | (enoFlag != 0) << 1 | (stwFlag != 0) << 2 | (writeFlag != 0) << 3 | (noIntFlag != 0) << 4 | (negatedFlag != 0) << 5);
    return writer;
}

void BinWriterUmAddType(BinWriter *writer, int32_t type)
{
    AppendByte(&writer->bytes, 1);
    AppendByte(&writer->bytes, (uint32_t)type);
}

void BinWriterUmAddDirectNative(BinWriter *writer, int32_t scope, int32_t location, uint32_t slotNr)
{
    AppendByte(&writer->bytes, 2);
    AppendByte(&writer->bytes, (uint32_t)scope);
    AppendByte(&writer->bytes, (uint32_t)location);
    AppendUInt32(&writer->bytes, slotNr);
}

void BinWriterUmAddDirectArea(BinWriter *writer, int32_t area, uint32_t offset)
{
    AppendByte(&writer->bytes, 3);
    AppendByte(&writer->bytes, (uint32_t)area);
    AppendUInt32(&writer->bytes, offset);
}

void BinWriterUmAddDirectDB(BinWriter *writer, int32_t area, int32_t dbNr, uint32_t offset)
{
    AppendByte(&writer->bytes, 4);
    AppendByte(&writer->bytes, (uint32_t)area);
    AppendUInt32(&writer->bytes, (uint32_t)dbNr);
    AppendUInt32(&writer->bytes, offset);
}

void BinWriterUmAddImmediate(BinWriter *writer, uint64_t constant)
{
    AppendByte(&writer->bytes, 5);
    AppendUInt64(&writer->bytes, constant);
}

void BinWriterUmAddImmediateLong(BinWriter *writer, const uint8_t *bytes, uint32_t len)
{
    AppendByte(&writer->bytes, 6);
    AppendUInt32(&writer->bytes, ImmediateLongTableStore(writer->table, bytes, (int32_t)len, 1));
    AppendUInt32(&writer->bytes, len);
}

static void AppendIndirectFlags(BinWriter *writer, uint32_t kind, int32_t typeSafeFlag, int32_t grantedFlag, int32_t ptrScope, uint32_t ptrNr)
{
    AppendByte(&writer->bytes, kind);
    AppendByte(&writer->bytes, (typeSafeFlag != 0) | (grantedFlag != 0) << 1);
    AppendByte(&writer->bytes, (uint32_t)ptrScope);
    AppendUInt32(&writer->bytes, ptrNr);
}

void BinWriterUmAddIndirectConst(BinWriter *writer, int32_t typeSafeFlag, int32_t grantedFlag, int32_t scope, uint32_t ptrNr, uint32_t offset)
{
    AppendIndirectFlags(writer, 7, typeSafeFlag, grantedFlag, scope, ptrNr);
    AppendUInt32(&writer->bytes, offset);
}

void BinWriterUmAddIndirectSlot(BinWriter *writer, int32_t typeSafeFlag, int32_t grantedFlag, int32_t ptrScope, uint32_t ptrNr, int32_t slotScope, uint32_t slotNr)
{
    AppendIndirectFlags(writer, 8, typeSafeFlag, grantedFlag, ptrScope, ptrNr);
    AppendByte(&writer->bytes, (uint32_t)slotScope);
    AppendUInt32(&writer->bytes, slotNr);
}

void BinWriterUmGetBytes(BinWriter *writer, GetByteCallback callback)
{
    Send(writer->bytes.data, writer->bytes.length, callback);
}

/* LanguageLevelDetector */

typedef struct
{
    Instance base;
    int32_t highest;
} LanguageLevelDetector;

void *CreateLanguageLevelDetectorUm(void)
{
    return NewInstance(sizeof(LanguageLevelDetector), FreeInstance);
}

int32_t LanguageLevelDetectorUmGetHighestLanguageLevel(LanguageLevelDetector *detector)
{
    return detector->highest;
}

void LanguageLevelDetectorUmBeginInstruction(LanguageLevelDetector *detector, int32_t plusOperator)
{
    int32_t level = OperatorLevel(plusOperator);
    if (level > detector->highest)
    {
        detector->highest = level;
    }
}

/* OptimizationInfo and its exchangers */

typedef struct
{
    Instance base;
    atomic_int references;
    uint8_t values[4];
    Buffer records;
} OptimizationInfo;

typedef struct
{
    Instance base;
    OptimizationInfo *info;
} Exchanger;

static void Unreference(OptimizationInfo *info)
{
    if (atomic_fetch_sub(&info->references, 1) == 1)
    {
        free(info->records.data);
        free(info);
    }
}

static void ReleaseOptimizationInfo(Instance *self)
{
    Unreference((OptimizationInfo *)self);
}

static void ReleaseExchanger(Instance *self)
{
    Unreference(((Exchanger *)self)->info);
    free(self);
}

void *CreateOptimizationInfoUm(uint8_t v1, uint8_t v2, uint8_t v3, uint8_t v4)
{
    OptimizationInfo *info = NewInstance(sizeof(OptimizationInfo), ReleaseOptimizationInfo);
    atomic_init(&info->references, 1);
    info->values[0] = v1;
    info->values[1] = v2;
    info->values[2] = v3;
    info->values[3] = v4;
    return info;
}

static void *NewExchanger(OptimizationInfo *info)
{
    Exchanger *exchanger = NewInstance(sizeof(Exchanger), ReleaseExchanger);
    atomic_fetch_add(&info->references, 1);
    exchanger->info = info;
    return exchanger;
}

void *OptimizationInfoUmGetLifeTimes(OptimizationInfo *info)
{
    return NewExchanger(info);
}

void *OptimizationInfoUmGetIndependentFragments(OptimizationInfo *info)
{
    return NewExchanger(info);
}

void *OptimizationInfoUmGetSingleAttributes(OptimizationInfo *info)
{
    return NewExchanger(info);
}

void *OptimizationInfoUmGetArrayLength(OptimizationInfo *info)
{
    return NewExchanger(info);
}

void OptimizationInfoUmWrite(OptimizationInfo *info, GetByteCallback outputStream)
{
    Send(info->values, 4, outputStream);
    Send(info->records.data, info->records.length, outputStream);
}

/* Starts the record of an exchanger call and gives the buffer that its arguments go to. */
static Buffer *Record(Exchanger *exchanger, uint32_t kind)
{
    AppendByte(&exchanger->info->records, kind);
    return &exchanger->info->records;
}

void LifeTimesExchangerUmSlot(Exchanger *exchanger, int32_t kind, int32_t location, uint32_t slotNumber)
{
    Buffer *record = Record(exchanger, 1);
    AppendByte(record, (uint32_t)kind);
    AppendByte(record, (uint32_t)location);
    AppendUInt32(record, slotNumber);
}

void LifeTimesExchangerUmAddressRange(Exchanger *exchanger, int32_t kind, int32_t location, uint32_t slotNumber, uint32_t firstCodeAddress, uint32_t lastCodeAddress)
{
    Buffer *record = Record(exchanger, 2);
    AppendByte(record, (uint32_t)kind);
    AppendByte(record, (uint32_t)location);
    AppendUInt32(record, slotNumber);
    AppendUInt32(record, firstCodeAddress);
    AppendUInt32(record, lastCodeAddress);
}

void IndependentFragmentsExchangerUmBeginParallel(Exchanger *exchanger, uint32_t count)
{
    AppendUInt32(Record(exchanger, 3), count);
}

void IndependentFragmentsExchangerUmBeginSequence(Exchanger *exchanger, uint32_t count, uint32_t firstCodeAddress, uint32_t lastCodeAddress)
{
    Buffer *record = Record(exchanger, 4);
    AppendUInt32(record, count);
    AppendUInt32(record, firstCodeAddress);
    AppendUInt32(record, lastCodeAddress);
}

void IndependentFragmentsExchangerUmEndParallel(Exchanger *exchanger)
{
    Record(exchanger, 5);
}

void IndependentFragmentsExchangerUmEndSequence(Exchanger *exchanger)
{
    Record(exchanger, 6);
}

void IndependentFragmentsExchangerUmGroup(Exchanger *exchanger, uint32_t firstCodeAddress, uint32_t lastCodeAddress)
{
    Buffer *record = Record(exchanger, 7);
    AppendUInt32(record, firstCodeAddress);
    AppendUInt32(record, lastCodeAddress);
}

void IndependentFragmentsExchangerUmLongJump(Exchanger *exchanger, uint32_t codeAddress)
{
    AppendUInt32(Record(exchanger, 8), codeAddress);
}

void IndependentFragmentsExchangerUmTISHint(Exchanger *exchanger, uint32_t codeAddress, int32_t t, int32_t r)
{
    Buffer *record = Record(exchanger, 9);
    AppendUInt32(record, codeAddress);
    AppendByte(record, t != 0);
    AppendByte(record, r != 0);
}

void IndependentFragmentsExchangerUmTISSequence(Exchanger *exchanger, uint32_t firstCodeAddress, uint32_t lastCodeAddress)
{
    Buffer *record = Record(exchanger, 10);
    AppendUInt32(record, firstCodeAddress);
    AppendUInt32(record, lastCodeAddress);
}

void SingleAttributesExchangerUmAddBooleanAttribute(Exchanger *exchanger, uint32_t id)
{
    AppendUInt32(Record(exchanger, 11), id);
}

void SingleAttributesExchangerUmAddIntAttribute(Exchanger *exchanger, uint32_t id, int32_t value)
{
    Buffer *record = Record(exchanger, 12);
    AppendUInt32(record, id);
    AppendUInt32(record, (uint32_t)value);
}

void SingleAttributesExchangerUmAddByteArrayAttribute(Exchanger *exchanger, uint32_t id, const uint8_t *byteArray, uint32_t len)
{
    Buffer *record = Record(exchanger, 13);
    AppendUInt32(record, id);
    AppendUInt32(record, len);
    Append(record, byteArray, len);
}

void ArrayLengthExchangerUmAddArrayElementCount(Exchanger *exchanger, uint32_t sac, int32_t arrayElementCount)
{
    Buffer *record = Record(exchanger, 14);
    AppendUInt32(record, sac);
    AppendUInt32(record, (uint32_t)arrayElementCount);
}

/* Keys */

typedef struct
{
    Instance base;
    size_t length;
    uint8_t bytes[];
} Key;

static Key *NewKey(const uint8_t *bytes, size_t length)
{
    Key *key = NewInstance(sizeof(Key) + length, FreeInstance);
    key->length = length;
    memcpy(key->bytes, bytes, length);
    return key;
}

void *KeyKeeperAddKey(const uint8_t *key, uint32_t keyLen)
{
    return keyLen == 0 ? NULL : NewKey(key, keyLen);
}

void *KeyKeeperGenKey(const uint8_t *seed, uint32_t seedLen, Key *keyInstance)
{
    uint8_t generated[32];
    HMAC(EVP_sha256(), keyInstance->bytes, (int)keyInstance->length, seed, seedLen, generated, NULL);
    return NewKey(generated, sizeof generated);
}

/* The SHA-256 of the public key's bytes followed by the target key's bytes. */
static void DeriveKey(const Key *publicId, const Key *targetId, uint8_t derived[32])
{
    EVP_MD_CTX *context = EVP_MD_CTX_new();
    EVP_DigestInit_ex(context, EVP_sha256(), NULL);
    EVP_DigestUpdate(context, publicId->bytes, publicId->length);
    EVP_DigestUpdate(context, targetId->bytes, targetId->length);
    EVP_DigestFinal_ex(context, derived, NULL);
    EVP_MD_CTX_free(context);
}

/* Tags */

typedef struct
{
    Instance base;
    uint8_t bytes[16];
} Tag;

void *CreateCsiTagUm(const uint8_t *tag, uint32_t tagLen)
{
    if (tagLen != 16)
    {
        return NULL;
    }
    Tag *created = NewInstance(sizeof(Tag), FreeInstance);
    memcpy(created->bytes, tag, 16);
    return created;
}

void *CreateCsiDefaultTagUm(void)
{
    return NewInstance(sizeof(Tag), FreeInstance);
}

void *CreateCsiRandomTagUm(void)
{
    Tag *created = NewInstance(sizeof(Tag), FreeInstance);
    RAND_bytes(created->bytes, 16);
    return created;
}

void *TagUmGetBytes(Tag *tag, GetByteCallback callback)
{
    Send(tag->bytes, 16, callback);
    return NULL;
}

/* MacCalculator */

void *MacCalculatorCalculate(Key *publicId, Key *targetId, const uint8_t *ptr, uint32_t count, GetByteCallback writeByteCallback)
{
    uint8_t key[32];
    uint8_t mac[32];
    DeriveKey(publicId, targetId, key);
    HMAC(EVP_sha256(), key, sizeof key, ptr, count, mac, NULL);
    Send(mac, 16, writeByteCallback);
    return NULL;
}

/* CsiEncoder */

typedef struct
{
    Instance base;
    EVP_CIPHER_CTX *context;
} CsiEncoder;

static void ReleaseCsiEncoder(Instance *self)
{
    EVP_CIPHER_CTX_free(((CsiEncoder *)self)->context);
    free(self);
}

void *CreateCsiEncoderUm(Key *publicId, Key *targetId, Tag *tag)
{
    uint8_t key[32];
    CsiEncoder *encoder = NewInstance(sizeof(CsiEncoder), ReleaseCsiEncoder);
    DeriveKey(publicId, targetId, key);
    encoder->context = EVP_CIPHER_CTX_new();
    EVP_EncryptInit_ex(encoder->context, EVP_aes_128_cbc(), NULL, key, tag->bytes);
    return encoder;
}

void CsiEncoderUmEncrypt(CsiEncoder *encoder, const uint8_t *ptr, uint32_t count, GetByteCallback writeByteCallback)
{
    uint8_t *encrypted = malloc((size_t)count + 16);
    int length = 0;
    EVP_EncryptUpdate(encoder->context, encrypted, &length, ptr, (int)count);
    Send(encrypted, (size_t)length, writeByteCallback);
    free(encrypted);
}

void CsiEncoderUmFinalize(CsiEncoder *encoder, GetByteCallback writeByteCallback)
{
    uint8_t encrypted[16];
    int length = 0;
    EVP_EncryptFinal_ex(encoder->context, encrypted, &length);
    Send(encrypted, (size_t)length, writeByteCallback);
}
