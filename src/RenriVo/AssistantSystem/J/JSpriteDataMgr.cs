/*
 * Keeps one shared cache of atlas data keyed by file name, reached through the lazily created
 * Instance. The Get methods load a missing entry from the JSpriteData resource folder through
 * ResourceManager, convert it into a JSpriteDataInfo, precompute its quads and cache it. Later
 * calls return the same object. Shutdown disposes the instance, and ResourceManagerSync drops
 * entries whose resource is gone.
 */
#region NAMESPACES
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Manager;
using RenriVo.AssistantSystem.JTransform;
#endregion

namespace RenriVo.AssistantSystem.J {
	// JSpriteData 공유Instance화 관리
	public class JSpriteDataMgr : IDisposable{
		private const string c_jsprDataResDir = "JSpriteData";
		private Dictionary<string, JSpriteDataInfo> _dicListDataInfo = new Dictionary<string, JSpriteDataInfo>();

		public JSpriteDataMgr() {
		}

		#region STATIC FUNCTIONS
		private static JSpriteDataMgr _sInstance = null;
		/// <summary>
		/// Built on first access; Shutdown resets it to null so the next access builds a fresh,
		/// empty manager.
		/// </summary>
		public static JSpriteDataMgr Instance {
			get {
				if( _sInstance == null ) {
					_sInstance = new JSpriteDataMgr();
				}
				return _sInstance;
			}
		}

		public static void Shutdown() {
			if( _sInstance == null ) {
				return;
			}
			_sInstance.Dispose();
			_sInstance = null;
		}
		#endregion
		public void Dispose() {
			Release( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// In the editor this returns at once, so nothing is released or dropped. Otherwise each
		/// info is released and the dictionary set to null, after which the Get methods on this
		/// object return null.
		/// </summary>
		private void Release( bool userDispose ) {
			if( Application.isEditor ) { return; }

			if( userDispose ) {
				if( _dicListDataInfo == null ) {
					return;
				}
				foreach( JSpriteDataInfo jSpriteDataInfo in _dicListDataInfo.Values ) {
					jSpriteDataInfo.Release();
				}
				_dicListDataInfo.Clear();
			}
			_dicListDataInfo = null;
		}

		/// <summary>
		/// A null name throws from ContainsKey. A load that fails adds no entry, so the indexer
		/// that follows throws KeyNotFoundException. The two list getters below take the same path.
		/// </summary>
		public JSpriteDataInfo GetJSpriteData( string jsprDataFileName ) {
			if( _dicListDataInfo == null ) {
				return null;
			}
			if( !_dicListDataInfo.ContainsKey( jsprDataFileName ) ) {
				LoadJSpriteData( jsprDataFileName, false );
			}

			return _dicListDataInfo[jsprDataFileName];
		}

		public List<JSprite.JSpriteInfo> GetJSpriteInfo( string jsprDataFileName ) {
			if( _dicListDataInfo == null ) {
				return null;
			}
			if( !_dicListDataInfo.ContainsKey( jsprDataFileName ) ) {
				LoadJSpriteData( jsprDataFileName, false );
			}

			return _dicListDataInfo[jsprDataFileName]._listSpriteInfo;
		}
		public List<JSprite.JSpriteAnimationInfo> GetJSpriteAnimationInfo( string jsprDataFileName ) {
			if( _dicListDataInfo == null ) {
				return null;
			}
			if( !_dicListDataInfo.ContainsKey( jsprDataFileName ) ) {
				LoadJSpriteData( jsprDataFileName, false );
			}

			return _dicListDataInfo[jsprDataFileName]._listAnimationInfo;
		}

		/// <summary>
		/// The info object takes copies of the asset's lists, but the frame objects in them are
		/// shared, so PreCalcVertexInfo writes into the frame objects of the loaded asset.
		/// </summary>
		private bool LoadJSpriteData( string jsprDataFileName, bool bResourcesUnloadAsset ){
			// Returns true when the entry exists or was added, and false for an empty name or a
			// resource that did not load.
			if( string.IsNullOrEmpty( jsprDataFileName ) ) { return false; }
			if( _dicListDataInfo == null ){ _dicListDataInfo = new Dictionary<string, JSpriteDataInfo>(); }
			// 존재하면
			if( _dicListDataInfo.ContainsKey( jsprDataFileName ) ) { return true; }
			
			// 로드가 필요하면
			// 없으면
			string jsprDataPath = string.Format( "{0}/{1}", c_jsprDataResDir, jsprDataFileName );
			JSpriteDataScriptableObject loadedJSpriteData = ResourceManager.instance.LoadResource<JSpriteDataScriptableObject>( jsprDataPath );
			if( loadedJSpriteData == null ) { return false; }

			// ScriptableObject를 DataInfo화 하여 Add.
			JSpriteDataInfo jSpriteData = new JSpriteDataInfo();
			jSpriteData._listSpriteInfo = new List<JSprite.JSpriteInfo>();
			jSpriteData._listAnimationInfo = new List<JSprite.JSpriteAnimationInfo>();
			jSpriteData._texturePackerXmlPath = loadedJSpriteData.tpXmlAssetPath;
			jSpriteData._goDeepName = loadedJSpriteData.goDeepName;
			jSpriteData._width = loadedJSpriteData.width;
			jSpriteData._height = loadedJSpriteData.height;
			jSpriteData._listSpriteInfo = new List<JSprite.JSpriteInfo>( loadedJSpriteData.listSpriteInfo );
			jSpriteData._listAnimationInfo = new List<JSprite.JSpriteAnimationInfo>( loadedJSpriteData.listAnimationInfo );
			loadedJSpriteData = null;
			if( bResourcesUnloadAsset ) {
				Resources.UnloadAsset( loadedJSpriteData );
			}
			// Vertex data is computed before the entry is stored, so entries are handed out with
			// their arrays ready.
			jSpriteData.PreCalcVertexInfo();
			_dicListDataInfo.Add( jsprDataFileName, jSpriteData );
			return true;
		}

		/// <summary>
		/// Returns true when at least one entry was dropped. A new dictionary is built instead of
		/// removing entries inside the loop, because removing from a Dictionary while enumerating
		/// it throws. Dropped infos are not released.
		/// </summary>
		public bool ResourceManagerSync() {
			Dictionary<string, JSpriteDataInfo> cleanDictionary = new Dictionary<string, JSpriteDataInfo>();

			// 정리
			foreach( KeyValuePair<string, JSpriteDataInfo> keyValuePair in _dicListDataInfo ) {
				string key = keyValuePair.Key;
				JSpriteDataInfo jSpriteDataInfo = keyValuePair.Value;

				string jsprDataPath = string.Format( "{0}/{1}", c_jsprDataResDir, key );
				if( ResourceManager.instance.HasResource<JSpriteDataScriptableObject>( jsprDataPath ) ) {
					cleanDictionary.Add( key, jSpriteDataInfo );
				}
			}

			if( _dicListDataInfo.Count == cleanDictionary.Count ) { return false; }

			_dicListDataInfo = cleanDictionary;
			return true;
		}
	}
}
