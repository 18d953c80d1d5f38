/*
 * Draws a 44 by 44 tile overlay over every tile whose tileCanDeploy flag is false, as one mesh of
 * quads textured from a packed sprite sheet. Awake builds all quad vertices once.
 * UpdateCanDeployArea then picks a border sprite for each blocked tile from its neighbours, writes
 * UVs and triangles for blocked tiles only, and shows the overlay. Showing starts a coroutine that
 * fades the material alpha along tileAnimationCurve and deactivates the object when the fade ends,
 * unless the last update asked for it to stay fully visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JSprite;
using RenriVo.Base;

[RequireComponent(typeof (MeshRenderer))]
[RequireComponent(typeof (MeshFilter))]
public class UndeployableArea : MonoBehaviour
{
		public static UndeployableArea instance;
		public AnimationCurve tileAnimationCurve;
		public TextAsset texturePackerXml;
		public int textureWidth;
		public int textureHeight;
		public List<JSpriteInfo> spriteInfos;

		/// <summary>
		/// Tiles per side; the vertex, UV and triangle arrays are all sized from it.
		/// </summary>
		private const int AREA_SIZE = 44;
		private Dictionary<string, JSpriteInfo> _cachedSpriteInfo = new Dictionary<string, JSpriteInfo> ();
		private float _startTime;
		public float disappearDuration = 1f;
		private Color _tileColor = new Color (1, 1, 1, 1);
		private Mesh _mesh;
		private MeshRenderer _meshRenderer;
		private bool _isShow;
		private bool _isUnHideable;
		private Material _tileCanDeployMaterial;
		private MeshFilter _meshFilter;

		private void Awake ()
		{
				instance = this;

				_meshFilter = GetComponent<MeshFilter> ();
				_meshRenderer = GetComponent<MeshRenderer> ();
				// renderer.material hands back a per-renderer copy, which is why OnDestroy
				// destroys it along with the mesh.
				_tileCanDeployMaterial = _meshRenderer.material;

				_meshFilter.mesh = _mesh = new Mesh ();
				_mesh.name = "UndeployableArea";
				// Four vertices per tile, row by row: tile (column j, row i) starts at vertex (i *
				// 44 + j) * 4 and spans x j to j+1, z -i to -i-1, so rows run toward negative z.
				Vector3[] vertices = new Vector3[AREA_SIZE * AREA_SIZE * 4];
				int index = 0;

				for (int i = 0; i < AREA_SIZE; i++) {
						for (int j = 0; j < AREA_SIZE; j++) {
								vertices [index++] = new Vector3 (j, 0.0f, -i);
								vertices [index++] = new Vector3 (j + 1f, 0.0f, -i);
								vertices [index++] = new Vector3 (j + 1f, 0.0f, -i - 1f);
								vertices [index++] = new Vector3 (j, 0.0f, -i - 1f);
						}
				}
				_mesh.vertices = vertices;

				foreach (JSpriteInfo value in spriteInfos) {
						// Dictionary.Add throws if two sprite infos share an id.
						_cachedSpriteInfo.Add (value.id, value);
				}
				HideCanDeployArea ();
		}

		private void OnDestroy ()
		{
				RenriVoUtility.DestroyImmediate (_tileCanDeployMaterial);
				RenriVoUtility.DestroyImmediate (_mesh);
				texturePackerXml = null;
				_meshFilter = null;
				_meshRenderer = null;
				instance = null;
		}

		public void InitTileCanDeploy (Color tileColor)
		{
				_isShow = false;
				// A zero alpha keeps the overlay invisible until the fade writes a curve value,
				// and clearing _isShow makes any running fade exit on its next frame.
				tileColor.a = 0.0f;
				_tileCanDeployMaterial.color = _tileColor = tileColor;
		}

		private IEnumerator HideTileCanDeploy ()
		{
				if (_tileCanDeployMaterial == null) {
						yield break;
				}
				_startTime = Time.time;
				while (true) {
						if (!_isShow) {
								yield break;
						}
						// An unhideable update pins alpha at 1 and ends the fade without
						// deactivating, so the overlay stays until the next show or hide.
						if (_isUnHideable) {
								_tileColor.a = 1f;
								_tileCanDeployMaterial.color = _tileColor;
								_isUnHideable = false;
								_isShow = false;
								yield break;
						}

						// Normalised fade progress: with disappearDuration 2 and 0.5 s since the
						// last show, the curve is sampled at 0.25.
						float currentTime = (Time.time - _startTime) / disappearDuration;
						_tileColor.a = tileAnimationCurve.Evaluate (currentTime);
						_tileCanDeployMaterial.color = _tileColor;

						if (currentTime >= 1.0f) {
								_isShow = false;
								HideCanDeployArea ();
								yield break;
						}
						yield return null;
				}
		}

		public void ShowTileCanDeploy ()
		{
				if (Main.instance.screenshotMode) {
						_isShow = false;
						gameObject.SetActive (false);
						return;
				}
				gameObject.SetActive (true);
				// Resetting the clock lets repeated shows extend a running fade, while the _isShow
				// guard stops a second coroutine from starting.
				_startTime = Time.time;
				if (!_isShow) {
						_isShow = true;
						StartCoroutine (HideTileCanDeploy ());
				}
		}

		public void HideCanDeployArea ()
		{
				_isShow = false;
				// Deactivating the object also stops its running coroutines.
				gameObject.SetActive (false);
		}

		public void UpdateCanDeployArea (bool setUnHideable, bool[,] tileCanDeploy)
		{
				_isUnHideable = setUnHideable;

				Vector2[] uv = new Vector2[AREA_SIZE * AREA_SIZE * 4];
				Vector2[] uvs = new Vector2[4];

				// Starts at all tiles and drops once per deployable tile, giving six triangle
				// indices per blocked tile.
				int cantDeployTileCount = AREA_SIZE * AREA_SIZE;
				int uvIndex = 0;

				for (int y = 0; y < AREA_SIZE; y++) {
						for (int x = 0; x < AREA_SIZE; x++) {
								// tileCanDeploy is indexed [x, y] and must be at least 44 by 44;
								// deployable tiles keep zero UVs and get no triangles, so nothing
								// is drawn there.
								if (tileCanDeploy [x, y]) {
										cantDeployTileCount--;
										uvIndex += 4;
								} else {
										GetSpriteUvs (uvs, GetDeployAreaSpriteName (x, y, tileCanDeploy));
										uv [uvIndex++] = uvs [0];
										uv [uvIndex++] = uvs [1];
										uv [uvIndex++] = uvs [2];
										uv [uvIndex++] = uvs [3];
								}
						}
				}

				int[] triangles = new int[cantDeployTileCount * 6];
				uvIndex = 0;

				for (int y = 0; y < AREA_SIZE; y++) {
						for (int x = 0; x < AREA_SIZE; x++) {
								if (tileCanDeploy [x, y]) {
										continue;
								}

								// Same vertex base as Awake with y as the row; the quad splits
								// into triangles 0-1-2 and 2-3-0.
								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4;
								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4 + 1;
								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4 + 2;

								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4 + 2;
								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4 + 3;
								triangles [uvIndex++] = (y * AREA_SIZE + x) * 4;
						}
				}
				_mesh.uv = uv;
				_mesh.triangles = triangles;
				ShowTileCanDeploy ();
		}
	
		private Vector2[] GetSpriteUvs (Vector2[] uvs, string spriteId)
		{
				JSpriteInfo info;
				if (_cachedSpriteInfo.TryGetValue (spriteId, out info)) {
						// Turns the pixel rectangle into 0..1 UVs with v flipped, so the rectangle
						// counts from the top: x 64 in a 256-wide texture gives u 0.25.
						float x = (float)info.x / (float)textureWidth;
						float y = (float)info.y / (float)textureHeight;
						float width = (float)info.width / (float)textureWidth;
						float height = (float)info.height / (float)textureHeight;
						// For a rotated sprite the corners are shifted by one step, so the packed
						// image maps onto the quad turned by 90 degrees.
						if (info.rotate) {
								uvs [0] = new Vector2 (x + width, 1f - y);
								uvs [1] = new Vector2 (x + width, 1f - (y + height));
								uvs [2] = new Vector2 (x, 1f - (y + height));
								uvs [3] = new Vector2 (x, 1f - y);
						} else {
								uvs [0] = new Vector2 (x, 1f - y);
								uvs [1] = new Vector2 (x + width, 1f - y);
								uvs [2] = new Vector2 (x + width, 1f - (y + height));
								uvs [3] = new Vector2 (x, 1f - (y + height));
						}
				}
				return uvs;
		}

		private string GetDeployAreaSpriteName (int x, int y, bool[,] tileCanDeploy)
		{
				// Clamping keeps every neighbour lookup in range; a border tile is named as if it
				// were the next tile inward.
				x = Mathf.Clamp (x, 1, AREA_SIZE - 2);
				y = Mathf.Clamp (y, 1, AREA_SIZE - 2);
				string spriteName = "deploy_";
				// The tens digit records an open vertical side (1 up, 2 down, up winning if both
				// are open), and the units digit records an open horizontal side (1 left, 2 right,
				// left winning).
				int state = 0;

				if (tileCanDeploy [x, y - 1]) {
						spriteName += "up";
						state += 10;
				} else if (tileCanDeploy [x, y + 1]) {
						spriteName += "down";
						state += 20;
				}
				if (tileCanDeploy [x - 1, y]) {
						spriteName += "left";
						state++;
				} else if (tileCanDeploy [x + 1, y]) {
						spriteName += "right";
						state += 2;
				}

				// Both digits set (11, 12, 21, 22) is an outer corner such as deploy_upleft, and
				// no diagonal check is needed.
				if (state > 10 && state % 10 > 0) {
						return spriteName;
				}

				// With no open side, diagonals pick a corner sprite, and the two opposite-pair
				// cases are tested first.
				if (state == 0) {
						if (tileCanDeploy [x + 1, y - 1] && tileCanDeploy [x - 1, y + 1]) {
								spriteName += "rightupleftdowncorner";
						} else if (tileCanDeploy [x + 1, y + 1] && tileCanDeploy [x - 1, y - 1]) {
								spriteName += "leftuprightdowncorner";
						} else if (tileCanDeploy [x + 1, y - 1]) {
								spriteName += "rightupcorner";
						} else if (tileCanDeploy [x + 1, y + 1]) {
								spriteName += "rightdowncorner";
						} else if (tileCanDeploy [x - 1, y - 1]) {
								spriteName += "leftupcorner";
						} else if (tileCanDeploy [x - 1, y + 1]) {
								spriteName += "leftdowncorner";
						} else {
								spriteName += "empty";
						}
						return spriteName;
				} else if (state == 1) {
						if (tileCanDeploy [x + 1, y - 1]) {
								spriteName += "dotrightup";
						} else if (tileCanDeploy [x + 1, y + 1]) {
								spriteName += "dotrightdown";
						}
				} else if (state == 2) {
						if (tileCanDeploy [x - 1, y - 1]) {
								spriteName += "dotleftup";
						} else if (tileCanDeploy [x - 1, y + 1]) {
								spriteName += "dotleftdown";
						}
				} else if (state == 10) {
						if (tileCanDeploy [x + 1, y + 1]) {
								spriteName += "dotrightdown";
						} else if (tileCanDeploy [x - 1, y + 1]) {
								spriteName += "dotleftdown";
						}
				} else if (state == 20) {
						if (tileCanDeploy [x + 1, y - 1]) {
								spriteName += "dotupright";
						} else if (tileCanDeploy [x - 1, y - 1]) {
								spriteName += "dotupleft";
						}
				}

				return spriteName;
		}
}
