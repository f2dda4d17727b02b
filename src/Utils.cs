using System.Security.Cryptography;
using System.Text;

namespace Utils
{
	public class Utils
	{
		/// <summary>
		/// Firma de las peticiones al servidor: el MD5 en hexadecimal (minúsculas) de los bytes UTF-8.
		/// </summary>
		public static string Md5Sum(string strToEncrypt)
		{
			byte[] hashBytes = MD5.HashData(Encoding.UTF8.GetBytes(strToEncrypt));
			StringBuilder hashString = new StringBuilder();
			foreach (byte b in hashBytes)
			{
				hashString.Append(b.ToString("x2"));
			}
			return hashString.ToString();
		}
	}
}
