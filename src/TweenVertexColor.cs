/*
 * Keeps every vertex colour of this object's mesh equal to `color`, in play mode and in edit mode.
 * In play mode it works on the instance from MeshFilter.mesh, and in edit mode on sharedMesh. On
 * destroy it writes the saved colours back and destroys the mesh.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

[ExecuteInEditMode]
public class TweenVertexColor : MonoBehaviour {
	
	public Color color = Color.white;
	private Color[] _originalColors;
	private Color[] _currentColors;
	private Mesh _mesh;
	
	protected void Awake()
	{
		if (Application.isPlaying)
			_mesh = GetComponent<MeshFilter>().mesh;
		else
			_mesh = GetComponent<MeshFilter>().sharedMesh;
		
		if(_mesh != null) {
			_originalColors = _mesh.colors;
			// A mesh without vertex colours gets a new array sized to vertexCount, filled with
			// white.
			if (_mesh.colors.Length > 0) {
				_currentColors = _originalColors;
			} else {
				_currentColors = new Color[_mesh.vertexCount];
				SetColor(Color.white);
			}
		}
	}
	void OnDestroy() {
		if (_mesh != null) {
			_mesh.colors = _originalColors;
			RenriVo.Base.RenriVoUtility.DestroyImmediate(_mesh);
		}
	}
	
	void Update () {
		if (_currentColors.Length > 0) {
			// Only the first vertex is compared, because SetColor always writes the same colour to
			// every vertex.
			if(_currentColors[0] != color) {
				SetColor(color);
			}
		}
	}
	protected void SetColor (Color color) {
		for (int i = 0; i < _currentColors.Length; i++) {
			_currentColors[i] = color;
		}
		// The filled array must be assigned to the mesh for the change to take effect.
		_mesh.colors = _currentColors;
	}
}
