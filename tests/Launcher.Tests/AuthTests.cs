/*
 * Encodes known login, password, ip and ux bytes into an auth key, and checks that each one can be
 * recovered by XOR of fixed key bytes.
 */
using System.Text;
using Launcher.Utils;
using Xunit;

namespace Launcher.Tests
{
    public class AuthTests
    {
        [Fact]
        public unsafe void KeyCarriesLoginPasswordIpAndUx()
        {
            byte[] login = Encoding.ASCII.GetBytes("player");
            byte[] password = Encoding.ASCII.GetBytes("0123456789abcdef");
            byte[] ip = { 127, 0, 0, 1 };
            byte[] ux = { 1, 2, 3, 4, 5, 6, 7, 8 };
            var info = new Auth.auth_info { ip_info = ip, login_len = (byte)login.Length, login_buff = login, pass_buff = password, ux = ux };
            byte[] key = new byte[Auth.AUTHKEY_SIZE];

            // The key is pinned so that the unsafe encoder can write through a pointer.
            fixed (byte* output = key)
                Auth.encodeAuthInfo(info, output);

            Assert.Equal(login.Length, key[0x9c4] ^ key[4] ^ key[5]);
            for (int j = 0; j < login.Length; j++)
                Assert.Equal(login[j], (byte)(key[128 + 128 * j] ^ (j - 1) ^ key[127 - j]));
            for (int j = 0; j < 16; j++)
                Assert.Equal(password[j], (byte)(key[2700 + 85 * j] ^ (j + 2) ^ key[2699 - j * 2]));
            Assert.Equal(ip, new[] { (byte)(key[0x30] ^ 0x48 ^ key[0x42]), (byte)(key[0x230] ^ key[0x64]), (byte)(key[0xa82] ^ key[0x9c5]), (byte)(key[0xfe0] ^ key[0xfff]) });
            Assert.Equal(ux, new[]
            {
                (byte)(key[0xff5] ^ key[0xfe7]), (byte)(key[0xfe6] ^ key[0xfeb]), (byte)(key[0x19] ^ key[0x1d]), (byte)(key[0x25] ^ key[0x23]),
                (byte)(key[0x37] ^ key[50]), (byte)(key[0x3b] ^ key[0x41]), (byte)(key[70] ^ key[0x4e]), (byte)(key[0x55] ^ key[0x59])
            });
        }
    }
}
