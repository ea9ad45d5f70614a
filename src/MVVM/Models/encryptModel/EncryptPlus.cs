using System;
using System.Security.Cryptography;
using System.Text;

namespace Monitor_Mobile.MVVM.Models.encryptModel
{
    /// <summary>
    /// Cifra la contraseña antes de enviarla al login.
    /// Formato de la llave publica (la que devuelve getPublicKey, guardada en profile.publicKey):
    /// Base64 del DER X.509 SubjectPublicKeyInfo (lo que da RSA.ExportSubjectPublicKeyInfo), sin
    /// encabezados PEM. Padding: RSA OAEP con SHA-256 (RSAEncryptionPadding.OaepSHA256).
    /// Salida: Base64 del texto cifrado. El back end lo descifra con la llave privada y el mismo
    /// padding.
    /// </summary>
    public static class EncryptPlus
    {
        /// <summary>
        /// Devuelve "" si falta el texto o la llave, o si la llave no es valida.
        /// </summary>
        public static string EncryptText(string text, string publicKey)
        {
            try
            {
                if (text == null || string.IsNullOrWhiteSpace(publicKey))
                {
                    Console.WriteLine("EncryptText: falta el texto o la llave publica");
                    return string.Empty;
                }

                using RSA rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey.Trim()), out _);

                byte[] encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.OaepSHA256);
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al encriptar: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
