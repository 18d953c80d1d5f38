/*
 * Holds one table object per concrete Table type. AddTable builds and initialises a table,
 * replacing any earlier one of that type. GetTable looks a table up by exact type. OnDestroy calls
 * Destroy on every table before clearing the static instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Base;

public class TableManager : MonoBehaviour
{
	public static TableManager instance;					// 인스턴스
	private Dictionary<Type, Table> _tables = new Dictionary<Type, Table>();	// 테이블 딕셔너리

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		// Destroy
		foreach (KeyValuePair<Type, Table> table in _tables)
		{
			table.Value.Destroy();
		}

		instance = null;
	}

	// 테이블 추가
	public void AddTable<T>() where T : Table, new()
	{
		Type type = typeof(T);
		Table instance;

		if (_tables.TryGetValue(type, out instance))
		{
			instance.Destroy();
			_tables.Remove(type);
		}

		instance = new T();

		// The table is registered before Init runs, so code inside Init that calls GetTable for
		// this type already finds the new object.
		_tables.Add(type, instance);
		instance.Init();
	}

	// 테이블 얻기
	public T GetTable<T>() where T : Table
	{
		Table instance = null;

		if (_tables.TryGetValue(typeof(T), out instance))
		{
			return instance as T;
		}

		return null;
	}
}
