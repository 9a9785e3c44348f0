/*
 * Serves translated strings and per-culture entry lists from the assembly's "Translater"
 * resources; Dispose releases them and leaves the instance unusable.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Collections;
using LorleTorUtilities;

namespace LanbeVan
{
	public class TranslaterPlugin : ITranslaterPlugin, IDisposable
	{
		private ResourceManager _RM;

		public TranslaterPlugin()
		{
			_RM					= new ResourceManager("Translater", Assembly.GetExecutingAssembly());
			_RM.IgnoreCase		= true;		// Resource Key는 항상 대소문자 구분 없이 사용함
		}

		public string GetString(string pCode, CultureInfo pCulture)
		{
			string	lRetVal		= "";

			try
			{
				// Any exception becomes an empty string, including a call after Dispose; a key
				// missing from every fallback culture still yields null.
				lRetVal = _RM.GetString(pCode, pCulture);
			}
			catch
			{
				lRetVal = "";
			}

			return lRetVal;
		}

		// 특정 Culture 전체를 순회하면서 데이터를 가져오도록 함
		public IDictionaryEnumerator GetEnumerator(CultureInfo pCulture)
		{
			// Passing true for tryParents falls back through parent cultures to the neutral
			// resources.
			try
			{
				// defaultCulture로 지원되는지 체크함 (unload 방지)
				return _RM.GetResourceSet(pCulture, true, true).GetEnumerator();
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void Dispose()
		{
			try
			{
				_RM.ReleaseAllResources();
			}
			catch
			{
			}

			try
			{
				_RM		= null;
			}
			catch
			{
			}
		}
	}
}
