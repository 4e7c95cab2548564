/*
 * Tests the key keeper, the MAC calculator and the CSI stream against .NET's own cryptography.
 * DerivedKey rebuilds the key from the public key and the seed, the MAC must equal a truncated
 * HMAC-SHA-256, and the CSI output must decrypt with AES-CBC.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal;
using Xunit;

namespace Siemens.Welrator.Lang.Tests
{
    public class KeyAndCsiTests
    {
        /// <summary>
        /// These inputs are fixed, so every test derives the same target key.
        /// </summary>
        private static readonly byte[] s_PublicKey = { 1, 2, 3, 4, 5 };
        private static readonly byte[] s_Seed = { 9, 8, 7 };

        private readonly Factory m_Factory = new Factory();
        private readonly KeyKeeper m_KeyKeeper = new KeyKeeper();

        /// <summary>
        /// The first 16 bytes of the SHA-256 of the public key followed by the target key, the
        /// target key being the HMAC-SHA-256 of the seed under the public key.
        /// </summary>
        private static byte[] DerivedKey(byte[] seed)
        {
            // Returns all 32 bytes of the hash; the MAC test keys its HMAC with all of them, while
            // the CSI test takes the first 16 as the AES key.
            return SHA256.HashData(s_PublicKey.Concat(HMACSHA256.HashData(s_PublicKey, seed)).ToArray());
        }

        private byte[] CalcMac(object publicId, object targetId, byte[] data)
        {
            // A new calculator is made and disposed for each MAC.
            using var calculator = m_Factory.CreateMacCalculator();
            return calculator.CalcMac(new TargetInfo { PublicId = publicId, TargetId = targetId }, data);
        }

        [Fact]
        public void KeyKeeperGeneratesTheSameTargetKeyFromTheSameSeed()
        {
            var publicId = m_KeyKeeper.AddKey(s_PublicKey);
            var data = new byte[] { 42 };
            var first = CalcMac(publicId, m_KeyKeeper.GenKey(s_Seed, publicId), data);

            // The same seed under the same public key gives the same MAC; a different seed gives
            // another.
            Assert.Equal(first, CalcMac(publicId, m_KeyKeeper.GenKey(s_Seed, publicId), data));
            Assert.NotEqual(first, CalcMac(publicId, m_KeyKeeper.GenKey(new byte[] { 1 }, publicId), data));
        }

        [Fact]
        public void KeyKeeperRefusesAnEmptyKey()
        {
            // A non-null but empty key is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => m_KeyKeeper.AddKey(new byte[0]));
        }

        [Fact]
        public void MacIsComputedFromTheDataAndBothKeys()
        {
            var publicId = m_KeyKeeper.AddKey(s_PublicKey);
            var data = new byte[] { 10, 20, 30 };

            var mac = CalcMac(publicId, m_KeyKeeper.GenKey(s_Seed, publicId), data);

            // The MAC is the first 16 bytes of HMAC-SHA-256 over the data under the derived key.
            Assert.Equal(HMACSHA256.HashData(DerivedKey(s_Seed), data).Take(16), mac);
        }

        [Fact]
        public void CsiStreamEncryptsAllThatIsWrittenUnderTheGivenMac()
        {
            var publicId = m_KeyKeeper.AddKey(s_PublicKey);
            var targetId = m_KeyKeeper.GenKey(s_Seed, publicId);
            // Bytes 100 to 115 form a 16-byte MAC, which later serves as the AES IV.
            var mac = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();
            var plain = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            var output = new MemoryStream();

            var stream = m_Factory.CreateCsiStream(output, publicId, targetId, 1, mac);
            // Writes of 5, 30 and 5 bytes cross the 16-byte block borders, so partial blocks carry
            // over between calls.
            stream.Write(plain, 0, 5);
            stream.Write(plain, 5, 30);
            stream.Write(plain, 35, 5);
            Assert.Equal(mac, stream.GetMac());
            stream.Dispose();
            // A second Dispose and a Flush after disposal don't throw, and the tag stays readable.
            stream.Dispose();
            stream.Flush();
            Assert.Equal(mac, stream.GetMac());

            using var aes = Aes.Create();
            aes.Key = DerivedKey(s_Seed).Take(16).ToArray();
            // The 40 plain bytes round up to 48, three AES blocks, with PKCS7 adding 8 bytes of
            // padding.
            Assert.Equal(48, output.Length);
            Assert.Equal(plain, aes.DecryptCbc(output.ToArray(), mac, PaddingMode.PKCS7));
        }

        [Fact]
        public void CsiStreamChoosesItsTagByModeAndMac()
        {
            var publicId = m_KeyKeeper.AddKey(s_PublicKey);
            var targetId = m_KeyKeeper.GenKey(s_Seed, publicId);
            byte[] Tag(int mode, byte[] mac)
            {
                using var stream = m_Factory.CreateCsiStream(new MemoryStream(), publicId, targetId, mode, mac);
                return stream.GetMac();
            }

            // Mode 18 ignores the one-byte MAC and gives 16 zero bytes.
            Assert.Equal(new byte[16], Tag(18, new byte[] { 1 }));
            // Mode 1 without a MAC makes a random 16-byte tag, different on each stream.
            var random = Tag(1, null);
            Assert.Equal(16, random.Length);
            Assert.NotEqual(random, Tag(1, null));
            // A 15-byte MAC is refused, and so is an output stream that can't be written.
            Assert.Throws<ArgumentException>(() => Tag(1, new byte[15]));
            Assert.Throws<ArgumentException>(() => m_Factory.CreateCsiStream(new MemoryStream(new byte[1], false), publicId, targetId, 1, null));
        }
    }
}
