using UnityEngine;

namespace Valrovel
{
	/// <summary>
	/// A base layout asset.
	/// </summary>
	public class BaseLayoutAsset : ScriptableObject
	{
		/// <summary>
		/// The base layout this file represents.
		/// </summary>
		public Data.BaseLayout layout;

		/// <summary>
		/// The layout reference is stored as given, not copied. A null or empty name leaves the
		/// default object name.
		/// </summary>
		public static BaseLayoutAsset Create(Data.BaseLayout baseLayout, string name = null)
		{
			var instance = ScriptableObject.CreateInstance<BaseLayoutAsset>();
			instance.layout = baseLayout;
			if (!string.IsNullOrEmpty(name))
			{
				instance.name = name;
			}
			return instance;
		}
	}
}
