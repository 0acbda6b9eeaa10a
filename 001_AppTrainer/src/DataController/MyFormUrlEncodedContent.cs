/*
 * Builds an HTTP request body in application/x-www-form-urlencoded format. Each pair is encoded
 * and joined as key=value with ampersands, turned into UTF-8 bytes, and passed to ByteArrayContent
 * with the matching content type header.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace AppTrainer.DataController
{
	public class MyFormUrlEncodedContent : ByteArrayContent
	{
		public MyFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection) : base(GetContentByteArray(nameValueCollection))
		{
			this.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
		}

		/// <summary>
		/// Pairs keep their input order, and duplicate keys are all written. An empty collection
		/// gives an empty body. Example: (a, "x y") and (b, null) give a=x+y&amp;b=.
		/// </summary>
		private static byte[] GetContentByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
		{
			if (nameValueCollection == null)
			{
				throw new ArgumentNullException("nameValueCollection");
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (KeyValuePair<string, string> current in nameValueCollection)
			{
				// The ampersand goes before every pair after the first. The length test is enough
				// because even an all-empty first pair leaves "=" in the builder.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append('&');
				}
				stringBuilder.Append(MyFormUrlEncodedContent.Encode(current.Key));
				stringBuilder.Append('=');
				stringBuilder.Append(MyFormUrlEncodedContent.Encode(current.Value));
			}
			return Encoding.UTF8.GetBytes(stringBuilder.ToString());
		}

		/// <summary>
		/// Null or empty input yields an empty string, so a null value still writes "key=". Any %20
		/// is rewritten to +, the form spelling of a space.
		/// </summary>
		private static string Encode(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				return WebUtility.UrlEncode(data).Replace("%20", "+");
			}
			return string.Empty;
		}
	}
}
