using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class STools {

	/// <summary>
	/// Picks uniformly, since the int Random.Range excludes its maximum. An empty call indexes
	/// element 0 of an empty array and throws.
	/// </summary>
	public static T RandomSelect<T>( params T[] alternatives )
	{
		int randomIndex = Random.Range( 0, alternatives.Length );
		return alternatives[ randomIndex ];
	}

	/// <summary>
	/// Returns lowercase hex. ASCIIEncoding turns non-ASCII characters into '?', so different
	/// inputs can hash the same.
	/// </summary>
	public static string sha1(string source)
	{
		// Converting the String to Array of Bytes
		System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
		
		// Instantiate the Cryptography Class
		SHA1 cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
		
		// Getting the Hash value of the String
		byte[] hash = cryptoTransformSHA1.ComputeHash(encoder.GetBytes(source));
		
		// Lets store the Hash value as String
		StringBuilder sb = new StringBuilder();
		
		foreach (byte b in hash)
		{
			// To convert to Hex
			sb.AppendFormat("{0:x2}",b);
		}
		
		// Hurray!! The HAsh value of the string.
		return sb.ToString();	
	}
    
}
