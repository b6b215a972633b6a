/*
 * Extracts an RSA modulus and exponent from a base64 public key by parsing it as ASN.1 twice: once
 * for the outer structure, then for its second child's value.
 */
using System;
using System.Reflection;

namespace NorviVex.Common
{
    internal class RSA
    {
		public static void SimpleParseASN1(string publicKey,ref byte[] modulus, ref byte[] exponent)
		{
			//get our public key header
			byte[] x = Convert.FromBase64String(publicKey);
			// Found by name through reflection; a null result makes the next line throw.
			Type type = Type.GetType("Mono.Security.ASN1");
			ConstructorInfo ctor = type.GetConstructor(new Type[] {typeof(byte[])});
			PropertyInfo value = type.GetProperty("Value");
			PropertyInfo item = type.GetProperty("Item");
			
			
			
			object y = ctor.Invoke(new object[] {x});
			object z = item.GetValue(y, new object[] {1});                      
			byte[] temp = (byte[]) value.GetValue(z, null);
			
			//remove the first byte
			byte[] sig = new byte[temp.Length - 1];
			// The second parse starts just after this skipped leading byte.
			Array.Copy(temp, 1, sig, 0, temp.Length-1);
			
			temp = sig;
			//public key has the two asn's in it
			y = ctor.Invoke(new object[] {temp});
			
			object mod = item.GetValue(y, new object[] {0});
			object exp = item.GetValue(y, new object[] {1});
			
			modulus = (byte[]) value.GetValue(mod, null);
			exponent = (byte[]) value.GetValue(exp, null);
		}
    }
    
}
