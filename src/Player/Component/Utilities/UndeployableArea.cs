/*
 * Draws an overlay mesh over the map grid in which only tiles marked not deployable get a quad,
 * each textured from an atlas sprite chosen by which neighbours are deployable, and then fades it
 * out. Awake builds four vertices per tile and caches the sprite info by id. UpdateCanDeployArea
 * turns a deploy grid into UVs and triangles and calls ShowTileCanDeploy, whose coroutine drives
 * the material alpha along tileAnimationCurve until it deactivates the object. The flags _isShow
 * and _isUnHideable and the _startTime field link that coroutine to the public show, repeat and
 * hide calls. When ChangeArea alters the map size, it rebuilds the vertices so their count matches
 * the UV arrays built from BgData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Bg;

namespace Player.Component.Utilities {
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class UndeployableArea : MonoBehaviour {
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so the most recently awakened overlay is the one
		/// reachable here.
		/// </summary>
		public static UndeployableArea instance;

		/// <summary>
		/// Elapsed seconds are divided by this, so the curve is sampled from 0 to 1 over this many
		/// seconds per fade.
		/// </summary>
		public float disappearDuration = 1f;
		public AnimationCurve tileAnimationCurve;								//地磚消失動畫曲線
		public TextAsset texturePackerXml;
		public int textureWidth;
		public int textureHeight;
		/// <summary>
		/// Copied into _cachedSpriteInfo in Awake, where a duplicate id makes Dictionary.Add throw.
		/// </summary>
		public List<RenriVo.AssistantSystem.J.JSprite.JSpriteInfo> spriteInfos;

		private Dictionary<string, RenriVo.AssistantSystem.J.JSprite.JSpriteInfo> _cachedSpriteInfo = new Dictionary<string, RenriVo.AssistantSystem.J.JSprite.JSpriteInfo>();

		private MeshFilter _meshFilter;
		private Mesh _mesh;
		private MeshRenderer _meshRenderer;
		private bool _isShow = false;											//正在顯示中 可否消失
		private bool _isUnHideable = false;										//是否要一直顯示
		private Color _tileColor = new Color(1f, 1f, 1f, 1f);
		private float _startTime = 0f;
		private Material _tileCanDeployMaterial;								//可部署地板材質
		/// <summary>
		/// Vertex count and row width from the last CreateVertices, compared in ChangeArea to skip
		/// needless rebuilds.
		/// </summary>
		private int verticesLength;
		private int verticesWidth;

		//取得可部署區域的meshFilter, 綁定材質
		void Awake() {
			instance = this;
			_meshFilter = GetComponent<MeshFilter>();
			_meshRenderer = GetComponent<MeshRenderer>();
			// Renderer.material returns a per-renderer instance, which OnDestroy destroys along
			// with the mesh.
			_tileCanDeployMaterial = _meshRenderer.material;
			_meshFilter.mesh = _mesh = new Mesh();
			_mesh.name = "UndeployableArea";

			foreach (RenriVo.AssistantSystem.J.JSprite.JSpriteInfo i in this.spriteInfos) {
				_cachedSpriteInfo.Add(i.id, i);
			}
			this.CreateVertices();
			HideCanDeployArea();
		}

		private void CreateVertices() {
			// Tile (x, y) owns vertices (y*MAP_WIDTH+x)*4 to +3, in top-left, top-right,
			// bottom-right, bottom-left order, with rows running toward negative z; on a 3-wide
			// map tile (1,2) starts at 28.
			Vector3[] vertices = new Vector3[BgData.MAP_WIDTH * BgData.MAP_HEIGHT * 4];
			int startIndex = 0;
			for(int y = 0; y < BgData.MAP_HEIGHT; y++) {
				for(int x = 0; x < BgData.MAP_WIDTH; x++) {
					vertices[startIndex++] = new Vector3(x, 0, -y);
					vertices[startIndex++] = new Vector3(x + 1, 0, -y);
					vertices[startIndex++] = new Vector3(x + 1, 0, -y - 1);
					vertices[startIndex++] = new Vector3(x, 0, -y - 1);
				}
			}
			// Clearing first drops any old triangles and UVs sized for a different vertex count.
			_mesh.Clear();
			_mesh.vertices = vertices;
			verticesLength = _mesh.vertices.Length;
			verticesWidth = BgData.MAP_WIDTH;
		}

		public void ChangeArea(int width, int height){
			BgData.ChangeMapSize(width, height);
			
			int verticesL = BgData.MAP_WIDTH * BgData.MAP_HEIGHT * 4;
			// Vertices are rebuilt when the tile count or the row width changes.
			if(verticesLength != verticesL || verticesWidth != BgData.MAP_WIDTH){
				this.CreateVertices();
			}
		}

		void OnDestroy() {
			RenriVoUtility.DestroyImmediate(_tileCanDeployMaterial);
			_tileCanDeployMaterial = null;

			RenriVoUtility.DestroyImmediate(_mesh);
			_mesh = null;

			texturePackerXml = null;
			_meshFilter = null;
			_meshRenderer = null;
			instance = null;
			tileAnimationCurve = null;
			texturePackerXml = null;
			spriteInfos = null;
			_cachedSpriteInfo = null;
		}

		public void InitTileCanDeploy(Color tileColor) {
			_isShow = false;
			tileColor.a = 0f;
			_tileCanDeployMaterial.color = _tileColor = tileColor;
		}

		//hide tile can deploy
		IEnumerator HideTileCanDeploy(bool repeat = false) {
			if(_tileCanDeployMaterial == null) yield break;
			_startTime = Time.time;
			// In repeat mode the fade plays three times before hiding.
			int count = 3;
			for(; ; ) {
				if(!_isShow) yield break;

				//If it's unhideable, it will set tile alpha to 1
				if(_isUnHideable) {
					_tileColor.a = 1;
					_tileCanDeployMaterial.color = _tileColor;

					_isUnHideable = false;
					_isShow = false;
					yield break;
				}

				float currentTime = (Time.time - _startTime) / disappearDuration;
				_tileColor.a = tileAnimationCurve.Evaluate(currentTime);
				_tileCanDeployMaterial.color = _tileColor;

				if(currentTime >= 1f) {
					if(repeat) {
						count--;
						if(count > 0) {
							_startTime = Time.time;
							_tileColor.a = 1f;
						} else {
							_isShow = false;
							HideCanDeployArea();
							yield break;
						}
					} else {
						_isShow = false;
						HideCanDeployArea();
						yield break;
					}
				}
				yield return null;
			}
		}

		//重新計算出可以部署的地板 在courseOfAction結束時使用
		public void RepeatTileCanDeploy() {
			gameObject.SetActive(true);
			// Resetting _startTime restarts a fade that is already running instead of starting a
			// second coroutine.
			_startTime = Time.time;
			if(!_isShow) {
				_isShow = true;
				StartCoroutine(HideTileCanDeploy(repeat: true));
			}
		}

		//Show texture deploy tile
		public void ShowTileCanDeploy() {
			// In screenshot mode the overlay stays hidden and no fade starts.
			if(Main.instance.screenshotMode)
			{
				_isShow = false;
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);
			_startTime = Time.time;
			if(!_isShow) {
				_isShow = true;
				StartCoroutine(HideTileCanDeploy(repeat: false));
			}
		}

		public void HideCanDeployArea() {
			_isShow = false;
			gameObject.SetActive(false);
		}

		//更新地板圖案
		public void UpdateCanDeployArea(bool setUnHideable, bool[,] tileCanDeploy) {
			_isUnHideable = setUnHideable;
			Vector2[] uvs = new Vector2[BgData.MAP_WIDTH * BgData.MAP_HEIGHT * 4];
			Vector2[] uvsTemp = new Vector2[4];
			int verticeCount = BgData.MAP_WIDTH * BgData.MAP_HEIGHT;
			int uvsStartIndex = 0;
			for(int y = 0; y < BgData.MAP_HEIGHT; y++) {
				for(int x = 0; x < BgData.MAP_WIDTH; x++) {
					// Deployable tiles leave their four UV slots at zero and get no triangles, so
					// verticeCount ends as the number of undeployable tiles; a 2x2 map with one
					// deployable tile yields 3 quads and 18 indices.
					if(tileCanDeploy[x, y] == true) {
						verticeCount--;
						uvsStartIndex += 4;
						continue;
					}
					GetSpriteUvs(uvsTemp, GetDeployAreaSpriteName(x, y, tileCanDeploy));
					uvs[uvsStartIndex++] = uvsTemp[0];
					uvs[uvsStartIndex++] = uvsTemp[1];
					uvs[uvsStartIndex++] = uvsTemp[2];
					uvs[uvsStartIndex++] = uvsTemp[3];
				}
			}

			int[] triangles = new int[verticeCount * 6];
			uvsStartIndex = 0;
			for(int y = 0; y < BgData.MAP_HEIGHT; y++) {
				for(int x = 0; x < BgData.MAP_WIDTH; x++) {
					if(tileCanDeploy[x, y] == true) continue;
					// Each quad is split into triangles 0-1-2 and 2-3-0 of its own four vertices.
					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4;
					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4 + 1;
					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4 + 2;

					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4 + 2;
					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4 + 3;
					triangles[uvsStartIndex++] = (y * BgData.MAP_WIDTH + x) * 4;
				}
			}

			_mesh.uv = uvs;
			_mesh.triangles = triangles;
			ShowTileCanDeploy();
		}

		/// <summary>
		/// Converts the sprite's pixel rectangle into 0 to 1 UVs, measuring y from the top of the
		/// atlas by subtracting it from 1; for example, x=64 and width=32 on a 256-pixel texture
		/// give xUV 0.25 and widthUV 0.125. An unknown id leaves the array as it was, so the
		/// previous tile's UVs are reused.
		/// </summary>
		private Vector2[] GetSpriteUvs(Vector2[] uvs, string spriteId) {
			RenriVo.AssistantSystem.J.JSprite.JSpriteInfo spriteInfo;
			if(_cachedSpriteInfo.TryGetValue(spriteId, out spriteInfo)) {
				float xUV = (float)spriteInfo.x / (float)textureWidth;
				float yUV = (float)spriteInfo.y / (float)textureHeight;
				float widthUV = (float)spriteInfo.width / (float)textureWidth;
				float heightUV = (float)spriteInfo.height / (float)textureHeight;

				// For rotated sprites the same four corners are assigned shifted by one position.
				if(spriteInfo.rotate) {
					uvs[0] = new Vector2(xUV + widthUV, 1 - (yUV));
					uvs[1] = new Vector2(xUV + widthUV, 1 - (yUV + heightUV));
					uvs[2] = new Vector2(xUV, 1 - (yUV + heightUV));
					uvs[3] = new Vector2(xUV, 1 - (yUV));
				} else {
					uvs[0] = new Vector2(xUV, 1 - (yUV));
					uvs[1] = new Vector2(xUV + widthUV, 1 - (yUV));
					uvs[2] = new Vector2(xUV + widthUV, 1 - (yUV + heightUV));
					uvs[3] = new Vector2(xUV, 1 - (yUV + heightUV));
				}
			}
			return uvs;
		}

		private string GetDeployAreaSpriteName(int x, int y, bool[,] tileCanDeploy) {
			// Clamping keeps every neighbour lookup inside the array, so border tiles take the
			// sprite name of the nearest inner tile.
			x = Mathf.Clamp(x, 1, BgData.MAP_WIDTH - 2);
			y = Mathf.Clamp(y, 1, BgData.MAP_HEIGHT - 2);
			string spriteName = "deploy_";
			// The tens digit records the vertical neighbour (1 up, 2 down) and the units digit the
			// horizontal one (1 left, 2 right).
			int key = 0;
			int factor;

			if(tileCanDeploy[x, y - 1]) {
				spriteName += "up";
				key += 10;
			} else if(tileCanDeploy[x, y + 1]) {
				spriteName += "down";
				key += 20;
			}

			if(tileCanDeploy[x - 1, y]) {
				spriteName += "left";
				key += 1;
			} else if(tileCanDeploy[x + 1, y]) {
				spriteName += "right";
				key += 2;
			}

			// When both a vertical and a horizontal neighbour are deployable, such as key 11 for
			// "deploy_upleft", the name is already complete.
			if((key > 10) && ((factor = key % 10) > 0)) {
				return spriteName;
			}

			// With no deployable orthogonal neighbour, only the diagonals decide the corner
			// sprite, and none at all gives "deploy_empty".
			if(key == 0) {
				if(tileCanDeploy[x + 1, y - 1] && tileCanDeploy[x - 1, y + 1]) {
					spriteName += "rightupleftdowncorner";
				} else if(tileCanDeploy[x + 1, y + 1] && tileCanDeploy[x - 1, y - 1]) {
					spriteName += "leftuprightdowncorner";
				} else if(tileCanDeploy[x + 1, y - 1]) {
					spriteName += "rightupcorner";
				} else if(tileCanDeploy[x + 1, y + 1]) {
					spriteName += "rightdowncorner";
				} else if(tileCanDeploy[x - 1, y - 1]) {
					spriteName += "leftupcorner";
				} else if(tileCanDeploy[x - 1, y + 1]) {
					spriteName += "leftdowncorner";
				}
				if(spriteName == "deploy_") spriteName += "empty";
				return spriteName;
			}

			// With exactly one deployable side, a deployable diagonal on the opposite side adds a
			// dot; for example, left plus right-up gives "deploy_leftdotrightup".
			if(key == 1) {
				if(tileCanDeploy[x + 1, y - 1]) {
					spriteName += "dotrightup";
				} else if(tileCanDeploy[x + 1, y + 1]) {
					spriteName += "dotrightdown";
				}
			} else if(key == 2) {
				if(tileCanDeploy[x - 1, y - 1]) {
					spriteName += "dotleftup";
				} else if(tileCanDeploy[x - 1, y + 1]) {
					spriteName += "dotleftdown";
				}
			} else if(key == 10) {
				if(tileCanDeploy[x + 1, y + 1]) {
					spriteName += "dotrightdown";
				} else if(tileCanDeploy[x - 1, y + 1]) {
					spriteName += "dotleftdown";
				}
			} else if(key == 20) {
				if(tileCanDeploy[x + 1, y - 1]) {
					spriteName += "dotupright";
				} else if(tileCanDeploy[x - 1, y - 1]) {
					spriteName += "dotupleft";
				}
			}
			return spriteName;
		}
	}
}
