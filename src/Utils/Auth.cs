/*
 * Packs login, password, address and flag bytes into a caller-supplied AUTHKEY_SIZE buffer, first
 * XOR-ing every byte with random noise and then storing each field byte XOR-ed with bytes already
 * in the buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher.Utils
{
    public class Auth
    {
        /// <summary>
        /// Number of bytes encodeAuthInfo touches; the output buffer must be at least this long.
        /// </summary>
        public const int AUTHKEY_SIZE = 4096;

        [StructLayout(LayoutKind.Sequential, Pack=0)]
        public struct auth_info
        {
            public byte[] ip_info;
            public byte login_len;
            public byte[] login_buff;
            public byte[] pass_buff;
            public byte[] ux;
        }
                
        public static Random thisRandom = new Random();
        
        /// <summary>
        /// Reads up to login_len login bytes, 16 password bytes, 4 ip_info bytes and 8 ux bytes, so
        /// each array must be at least that long. Login byte j lands at 128 + 128*j, so j = 30
        /// gives 3968 and a login_len above 31 writes past 4096. The noise comes from the shared
        /// static Random, so the same input gives different output on each call.
        /// </summary>
        public unsafe static void encodeAuthInfo(auth_info info, byte* Out)
        {
            byte login_len;
            uint i;
            
            for (i = 0; i < AUTHKEY_SIZE; i++)
                Out[i] ^= (byte)((((byte)thisRandom.Next()) * ((byte)thisRandom.Next())) ^ (i + 13));

            login_len = info.login_len;
            fixed (byte* login_buff = info.login_buff)
            {
                {
                    byte j;
                    for (j = 0; j < login_len; j++)
                        Out[128 + 128 * j] = (byte)((login_buff[j]) ^ (j - 1) ^ Out[127 - j]);
                }
            }
            fixed (byte* pass_buff = info.pass_buff)
            {
                for (byte j = 0; j < 16; j++)
                    Out[2700 + 85 * j] = (byte)((pass_buff[j]) ^ (j + 2) ^ Out[2699 - j * 2]);
            }
            fixed (byte* ip_info = info.ip_info)
            {
                Out[0x30] = (byte)((ip_info[0]) ^ (0x48 ^ Out[0x42]));
                Out[0x230] = (byte)((ip_info[1]) ^ Out[0x64]);
                Out[0xa82] = (byte)((ip_info[2]) ^ Out[0x9c5]);
                Out[0xfe0] = (byte)((ip_info[3]) ^ Out[0xfff]);
            }
            fixed (byte* ux = info.ux)
            {
                Out[0xff5] = (byte)((ux[0]) ^ Out[0xfe7]);
                Out[0xfe6] = (byte)((ux[1]) ^ Out[0xfeb]);
                Out[0x19] = (byte)((ux[2]) ^ Out[0x1d]);
                Out[0x25] = (byte)((ux[3]) ^ Out[0x23]);
                Out[0x37] = (byte)((ux[4]) ^ Out[50]);
                Out[0x3b] = (byte)((ux[5]) ^ Out[0x41]);
                Out[70] = (byte)((ux[6]) ^ Out[0x4e]);
                Out[0x55] = (byte)((ux[7]) ^ Out[0x59]);
            }
            Out[0x9c4] = (byte)(login_len ^ Out[4] ^ Out[5]);
        }
    }
}
