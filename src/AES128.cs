/*
 * Holds one Aes instance shared by both transforms. AES128_Set_Key must run first; after that,
 * each call rewrites the first 16 bytes of the array in place.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelfServiceApp
{
    // AES-128 sobre un bloque de 16 bytes, en el mismo arreglo (ECB, sin relleno).
    public class AES128
    {
        Aes Cifrador = Aes.Create();

        public void AES128_Set_Key()
        {
            byte[] Key = new byte[16];
            // A key shorter than 16 characters makes Array.Copy throw.
            Array.Copy(Encoding.ASCII.GetBytes(Globales.Hand_Shake_Key), Key, 16);
            Cifrador.Key = Key;
        }

        public void AES_Encrypt(byte[] Bloque)
        {
            lock (Cifrador)
                Cifrador.EncryptEcb(Bloque.AsSpan(0, 16), Bloque.AsSpan(0, 16), PaddingMode.None);
        }

        public void AES_Decrypt(byte[] Bloque)
        {
            lock (Cifrador)
                Cifrador.DecryptEcb(Bloque.AsSpan(0, 16), Bloque.AsSpan(0, 16), PaddingMode.None);
        }
    }
}
