/*
 * Builds its own four-vertex quad lying in the XZ plane and, on each sprite change, reshapes the
 * vertices as well as the UVs, so the quad keeps the sprite's aspect ratio and any trim offset.
 * Init creates the mesh once, then applies mainSpriteId and color through the base SetSprite and
 * SetColor. SetSpriteInfo first sizes the quad so its longer side is 1 unit, then assigns corner
 * UVs, reordering them for rotated atlas entries and swapping left and right for mirrored ones.
 * OnDestroy destroys the generated mesh and the inspector material.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class JSpritePlane : JSprite
{

    #region property
    public Mesh generatedMesh
    {
        get
        {
            return _mesh;
        }
    }
    #endregion

    protected override void Init()
    {
        // Init may be reached more than once; an existing mesh is kept.
        if (_mesh != null) return;
        CreateMesh();
        SetSprite(mainSpriteId);
        SetColor(color);

    }
    void CreateMesh()
    {
        // The new mesh becomes the filter's mesh. Corners go bottom-left, top-left, top-right,
        // bottom-right in X/Z, and SetSpriteInfo's vertex and UV arrays follow the same order;
        // triangles 0-1-2 and 2-3-0 cover the quad.
        GetComponent<MeshFilter>().mesh = _mesh = new Mesh();
        _mesh.vertices = new Vector3[] {
				new Vector3 (-0.5f, 0, -0.5f),
				new Vector3 (-0.5f, 0, 0.5f),
				new Vector3 (0.5f, 0, 0.5f),
				new Vector3 (0.5f, 0, -0.5f)
	    };
        _mesh.uv = new Vector2[]{
				new Vector2 (0, 0),
				new Vector2 (0, 1),
				new Vector2 (1, 1),
				new Vector2 (1, 0)
		};
        // Four entries to match the four vertices, so SetColor can refill them.
        _currentColors = new Color[]{
			Color.white,
			Color.white,
			Color.white,
			Color.white
		};
        _mesh.colors = _currentColors;
        _mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
    }

    void OnDestroy()
    {
        // This component created the mesh, so it is destroyed rather than restored.
        RenriVo.Base.RenriVoUtility.DestroyImmediate(_mesh);
        _mesh = null;
        if (materialForInspector != null)
        {
            RenriVo.Base.RenriVoUtility.DestroyImmediate(materialForInspector);
            materialForInspector = null;
        }

        texturePackerXml = null;
    }


    void OnEnable()
    {
        
        if (Application.isPlaying)
        {
            // Only the first enable picks a sprite; re-enabling keeps whatever is shown.
            if (_currentJSpriteInfo == null)
            {
                if (string.IsNullOrEmpty(mainSpriteId))
                {
                    SetSpriteInfo(listJSpriteInfo[0]);
                }
                else
                {
                    SetSprite(mainSpriteId);
                }
            }

            //animation
            if (autoPlayAnimation && mainAnimationId != string.Empty)
            {
                // Starts the main animation directly with rewind rather than through the
                // playMainAnim flag.
                Play(mainAnimationId, true);
				_accTime = 0;
            }
        }
        else // in editor mode
        {
            // only run this code look like it is running in play mode, we will create a new material
            if (materialForInspector == null)
            {
                materialForInspector = new Material(renderer.sharedMaterial);

                // just init first sprite
                if (listJSpriteInfo.Count > 0)
                {
                    if (string.IsNullOrEmpty(mainSpriteId))
                    {
                        SetSpriteInfo(listJSpriteInfo[0]);
                    }
                    else
                    {
                        SetSprite(mainSpriteId);
                    }
                }
            }
        }
    }

    #region sprite function
    public override void SetSpriteInfo(JSpriteInfo jSpriteInfo)
    {
        if (jSpriteInfo == null) return;
        _currentJSpriteInfo = jSpriteInfo;
        float w = jSpriteInfo.width;
        float h = jSpriteInfo.height;
        float oW = jSpriteInfo.oWidth;
        float oH = jSpriteInfo.oHeight;
        float _xMesh, _yMesh, _wMesh, _hMesh, offsetX, offsetY;
        float oX = jSpriteInfo.oX;
        float oY = jSpriteInfo.oY;
        float notResizableAxis = 1;
        float notResizableAxis_OriginalSprite = 1;

        // Trimmed case: oW x oH is the untrimmed size and w x h the kept part. The larger
        // untrimmed side maps to 1 unit, and the kept part is sized and shifted inside that box.
        if (jSpriteInfo.trim)
        {
            // if ratio > 1: Only resize mesh not vetexWidth
            // if ratio < 1: Only resize mesh not vetexWidth
            if (oW > oH)
            {
                notResizableAxis_OriginalSprite = oH / oW;
            }
            else if (oH > oW)
            {
                notResizableAxis = oW / oH;
            }

            // A rotated entry stores the kept part turned a quarter, so h spans X and w spans Z.
            if (jSpriteInfo.rotate)
            {
                _wMesh = h / oW * notResizableAxis;
                _hMesh = w / oH * notResizableAxis_OriginalSprite;

                // Calculate vertexScale base on mesh
                float vertexScaleX = _wMesh / h;
                float vertexScaleY = _hMesh / w;

                // offsetTrim.Y: base on (h) due to the sprite is rotated
                offsetX = vertexScaleX * ((oX - (oW - (oX + h))) * 0.5f);
                offsetY = vertexScaleY * (oH * 0.5f - (oY + w));
            }
            else
            {
                // Example: oW 100, oH 50, w 60, h 40, oX 10, oY 5. The box is 1x0.5, so _wMesh is
                // 0.6, _hMesh 0.4, and both scales are 0.01 units per pixel. Margins of 10 left
                // and 30 right give offsetX -0.1, and offsetY is 0.01*(25-45) = -0.2, so the quad
                // spans X -0.4..0.2 and Z -0.2..0.2.
                _wMesh = w / oW * notResizableAxis;
                _hMesh = h / oH * notResizableAxis_OriginalSprite;

                float vertexScaleX = _wMesh / w;
                float vertexScaleY = _hMesh / h;

                offsetX = vertexScaleX * ((oX - (oW - (oX + w))) * 0.5f);
                offsetY = vertexScaleY * (oH * 0.5f - (oY + h));
            }

            // correct offsetX base oX has already the adjust with mirror
            if (jSpriteInfo.mirror)
            {
                // Mirroring flips the sprite left-right, so the horizontal trim shift flips too.
                offsetX = -offsetX;
            }
            _xMesh = -_wMesh * 0.5f;
            _yMesh = offsetY;

            _mesh.vertices = new Vector3[]
            {
                new Vector3 (offsetX + _xMesh, 0.0f, _yMesh),
                new Vector3 (offsetX + _xMesh, 0.0f, _yMesh + _hMesh),
                new Vector3 (offsetX + _wMesh * 0.5f, 0.0f, _yMesh + _hMesh),
                new Vector3 (offsetX + _wMesh * 0.5f, 0.0f, _yMesh)
            };
        }
        else
        {
            // if w < h: We just resize vertexHeight (then _mesh = 1x{height/width})
            // if w > h: We just resize vertexWidth (then _mesh = {width/height}x1)
            if (w > h)
            {
				// w/h = 2 => height = 0.5f (mesh box: 1x0.5f)
                notResizableAxis = h / w;
            }
            else if (h > w)
            {
				// w/h = 0.5f => height = 2 (mesh box: 0.5fx1)
                notResizableAxis_OriginalSprite = w / h;
            }

            // Untrimmed sprites are centered on the origin with no offset.
            _mesh.vertices = new Vector3[] {
                new Vector3 (-0.5f * notResizableAxis_OriginalSprite, 0, -0.5f * notResizableAxis ),
                new Vector3 (-0.5f * notResizableAxis_OriginalSprite, 0, 0.5f * notResizableAxis),
                new Vector3 (0.5f * notResizableAxis_OriginalSprite, 0, 0.5f * notResizableAxis),
                new Vector3 (0.5f * notResizableAxis_OriginalSprite, 0, -0.5f * notResizableAxis)
            };
        }

        // Set _mesh uvs
        float x = (float)jSpriteInfo.x / (float)width;
        // UV rectangle in 0..1 atlas space, V flipped because atlas y counts from the top; width
        // and height are the atlas size from the base class.
        float y = (float)jSpriteInfo.y / (float)height;
        float wNew = w / width;
        float hNew = h / height;
        Vector2[] _uvs = new Vector2[4];
        // For rotated entries each vertex takes the atlas corner one step further clockwise than
        // in the plain case, which turns the image a quarter turn on the quad.
        if (jSpriteInfo.rotate)
        {
            _uvs[0] = new Vector2(x, 1 - y);
            _uvs[1] = new Vector2(x + wNew, 1 - y);
            _uvs[2] = new Vector2(x + wNew, 1 - (y + hNew));
            _uvs[3] = new Vector2(x, 1 - (y + hNew));
        }
        else
        {
            _uvs[0] = new Vector2(x, 1 - (y + hNew));
            _uvs[1] = new Vector2(x, 1 - y);
            _uvs[2] = new Vector2(x + wNew, 1 - y);
            _uvs[3] = new Vector2(x + wNew, 1 - (y + hNew));
        }

        // Swapping left and right corners (0 with 3, 1 with 2) mirrors the image without moving
        // the vertices.
        if (jSpriteInfo.mirror)
        {
            Vector2 tmpUv = _uvs[0];
            _uvs[0] = _uvs[3];
            _uvs[3] = tmpUv;
            tmpUv = _uvs[1];
            _uvs[1] = _uvs[2];
            _uvs[2] = tmpUv;
        }

        _mesh.uv = _uvs;
    }

    void SetSpriteInfoForInspector(JSpriteInfo jSpriteInfo)
    {
        float x = jSpriteInfo.x;
        float y = jSpriteInfo.y;
        float wOri = jSpriteInfo.width;
        float hOri = jSpriteInfo.height;
        float xFixMesh = x;
        float wFixMesh = wOri;

        if (jSpriteInfo.mirror)
        {
            xFixMesh = x + wOri;
            wFixMesh = wOri * (-1);
        }

        if (materialForInspector != null)
        {
            materialForInspector.mainTextureOffset = new Vector2(xFixMesh / width, -(y / height) + 1 - hOri / height);
            materialForInspector.mainTextureScale = new Vector2(wFixMesh / width, hOri / height);
        }
    }
    #endregion sprite function
}
