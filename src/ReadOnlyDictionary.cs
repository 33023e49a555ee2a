using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valbeto.Registration
{
	/// <summary>
	/// Implemementation of an IDictionary that only allows for read data
	/// </summary>
	/// <typeparam name="K">The key type</typeparam>
	/// <typeparam name="V">The value type</typeparam>
	public sealed class ReadOnlyDictionary<K, V>: IDictionary<K, V>
	{
		#region -= IDictionary<K, V> Implemenation =-

		/// <summary>
		/// Specialty constructor
		/// </summary>
		public ReadOnlyDictionary()
		{
			this.innerDictionary = new Dictionary<K, V>();
		}

		/// <summary>
		/// New specialty constructor
		/// </summary>
		public ReadOnlyDictionary(IDictionary<K, V> dictionary)
		{
			// Keeps a reference to the given dictionary without copying it, so the caller can
			// still change the contents.
			this.innerDictionary = dictionary;
		}

		/// <summary>
		/// Determines if a key exists in this dictionary.
		/// </summary>
		public bool ContainsKey(K key)
		{
			return this.innerDictionary.ContainsKey(key);
		}

		/// <summary>
		/// Throws a NotSupportedException exception message
		/// </summary>
		public void Add(K key, V value)
		{
			throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ"));
		}

		/// <summary>
		/// Throws a NotSupportedException exception message
		/// </summary>
		public void Add(KeyValuePair<K, V> item)
		{
			throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ"));
		}

		/// <summary>
		/// Throws a NotSupportedException exception message
		/// </summary>
		public bool Remove(K key)
		{
			throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ"));
		}

		/// <summary>
		/// Throws a NotSupportedException exception message
		/// </summary>
		public bool Remove(KeyValuePair<K, V> item)
		{
			throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ"));
		}

		/// <summary>
		/// Throws a NotSupportedException exception message
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ"));
		}

		/// <summary>
		/// Copies the items into the array, which changes nothing here
		/// </summary>
		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			this.innerDictionary.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Safe method for getting the value of the specified item
		/// </summary>
		public bool TryGetValue(K key, out V value)
		{
			// Returns false and the default value for a missing key, while the indexer throws
			// instead.
			return this.innerDictionary.TryGetValue(key, out value);
		}

		/// <summary>
		/// Retrieve a value from this dictionary
		/// </summary>
		public V this[K key]
		{
			// Throws KeyNotFoundException for an unknown key.
			get { return this.innerDictionary[key]; }
			set { throw new NotSupportedException(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓍᓒᓌᓝᓒᓘᓗᓊᓛᓢᒉᓒᓜᒉᓛᓎᓊᓍᒖᓘᓗᓕᓢ")); }
		}

		/// <summary>
		/// Collecton of keys
		/// </summary>
		public ICollection<K> Keys
		{
			// Keys and Values come straight from the inner dictionary, so casting them back may
			// allow changes.
			get { return this.innerDictionary.Keys; }
		}

		/// <summary>
		/// Collection of values
		/// </summary>
		public ICollection<V> Values
		{
			get { return this.innerDictionary.Values; }
		}
		#endregion

		#region -= ICollection<V> Implemenation =-

		/// <summary>
		/// Safe method for determining if this dictionary contains a specified key-value pair
		/// </summary>
		public bool Contains(KeyValuePair<K, V> item)
		{
			return this.innerDictionary.Contains(item);
		}

		/// <summary>
		/// The count of items in this dictionary
		/// </summary>
		public int Count
		{
			get { return this.innerDictionary.Count; }
		}

		/// <summary>
		/// flag to indicate read only
		/// </summary>
		public bool IsReadOnly
		{
			// Always true, even though the inner dictionary can still change.
			get { return true; }
		}

		IEnumerator<KeyValuePair<K, V>> IEnumerable<KeyValuePair<K, V>>.GetEnumerator()
		{
			return this.innerDictionary.GetEnumerator();
		}
		#endregion

		#region -= IEnumerator<V> Implemenation =-
		/// <summary>
		/// Iterating method for this class
		/// </summary>
		/// <returns>IEnumerator </returns>
		public IEnumerator GetEnumerator()
		{
			return this.innerDictionary.GetEnumerator();
		}
		#endregion

		#region -= Class Parameters =-
		internal IDictionary<K, V> innerDictionary;
		#endregion
	}
}
