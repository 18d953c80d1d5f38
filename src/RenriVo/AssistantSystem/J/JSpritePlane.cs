/*
 * A JSprite that draws the current frame as a four-vertex quad mesh owned by this object. Init
 * builds the mesh once and applies the main sprite and colour, and SetSpriteInfo swaps in a
 * frame's precomputed vertices and UVs. In edit mode OnEnable copies the shared material for
 * inspector preview, and OnDestroy destroys the mesh and that copy.
 */
#region NAMESPACES
using UnityEngine;
#endregion

namespace RenriVo.AssistantSystem.J {
    [ExecuteInEditMode]
    [RequireComponent( typeof( MeshFilter ), typeof( MeshRenderer ) )]
    public class 

    JSpritePlane : JSprite {
        /// <summary>
        /// Null until Init has built the mesh.
        /// </summary>
        public Mesh generatedMesh {
            get {
                return _mesh;
            }
        }

        /// <summary>
        /// Returns early once _mesh exists, so repeated calls keep the same mesh.
        /// </summary>
        protected override void Init() {
            if( _mesh != null ) {
                return;
            }
            CreateMesh();

            SetSprite( mainSpriteId );
            SetColor( color );
        }

        private void CreateMesh() {
            _mesh = new Mesh();
            GetComponent<MeshFilter>().mesh = _mesh;

            // A unit quad in the XZ plane with its corners in the order the precomputed frame
            // arrays use, so those arrays replace these one for one.
            _mesh.vertices = new Vector3[] {
                new Vector3( -0.5f, 0, -0.5f ),
                new Vector3( -0.5f, 0,  0.5f ),
                new Vector3(  0.5f, 0,  0.5f ),
                new Vector3(  0.5f, 0, -0.5f )
            };

            _mesh.uv = new Vector2[] {
                new Vector2( 0, 0 ),
                new Vector2( 0, 1 ),
                new Vector2( 1, 1 ),
                new Vector2( 1, 0 )
            };

            this._currentColors = new Color[]{
                Color.white, Color.white, Color.white, Color.white
            };

            _mesh.colors = this._currentColors;
            // The two triangles 0-1-2 and 2-3-0 wind so that the quad faces up toward +y.
            _mesh.triangles = new int[]{ 0, 1, 2, 2, 3, 0 };
        }

        void OnDestroy(){
            DestroyImmediate( _mesh );
            _mesh = null;
            if( materialForInspector != null ) {
                DestroyImmediate( materialForInspector );
                materialForInspector = null;
            }
            texturePackerXml = null;
            ReleaseSpriteInfo();
        }

        void OnEnable() {
            // A frame is chosen only if none is set yet, and the main animation restarts from time
            // zero.
            if( Application.isPlaying ) {
                if( _currentJSpriteInfo == null ) {
                    if( string.IsNullOrEmpty( mainSpriteId ) ) {
                        SetSpriteInfo( listJSpriteInfo[0] );
                    }
                    else {
                        SetSprite( mainSpriteId );
                    }
                }
                if( autoPlayAnimation && mainAnimationId != string.Empty ) {
                    Play( mainAnimationId, true );
                    _accTime = 0.0f;
                }
            }
            else {
                // The material is copied once, so inspector previews leave the shared material
                // unchanged.
                if( materialForInspector == null ) {
                    materialForInspector = new Material( GetComponent<Renderer>().sharedMaterial );
                    if( listJSpriteInfo.Count > 0 ) {
                        if( string.IsNullOrEmpty( mainSpriteId ) ) {
                            SetSpriteInfo( listJSpriteInfo[0] );
                        }
                        else {
                            SetSprite( mainSpriteId );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The frame's arrays are assigned as they are, so PreCalcVertexInfo must have run on the
        /// frame and Init must have created _mesh.
        /// </summary>
        public override void SetSpriteInfo( JSpriteInfo jSpriteInfo ) {
            if( jSpriteInfo == null ) { return; }
            _currentJSpriteInfo = jSpriteInfo;
            if( _sprDataManageType == DataManageType.Outside ) {
                _mesh.vertices = jSpriteInfo.arrVt3Vert;
                _mesh.uv = jSpriteInfo.arrVt2UV;
            }
            else {
                _mesh.vertices = jSpriteInfo.arrVt3Vert;
                _mesh.uv = jSpriteInfo.arrVt2UV;
            }
        }
        /// <summary>
        /// Previews a frame by offsetting and scaling the inspector material's texture, with v
        /// flipped to count from the bottom. A mirrored frame starts at its right edge with a
        /// negative scale: width 1024, x 256 and w 128 give offset 0.375 and scale -0.125.
        /// </summary>
        private void SetSpriteInfoForInspector( JSpriteInfo jSpriteInfo ) {
            // 사전정보
            float x = jSpriteInfo.x;
            float y = jSpriteInfo.y;
            float w = jSpriteInfo.width;
            float h = jSpriteInfo.height;

            // Vertex
            float sX, sW;
            // 미러
            if( jSpriteInfo.mirror ) { sX = x + w; sW = w * -1.0f; }
            else { sX = x; sW = w; }

            // 인스펙터용
            if( materialForInspector != null ) {
                materialForInspector.mainTextureOffset = new Vector2( sX / width, -( y / height ) + 1 - ( h / height) );
                materialForInspector.mainTextureScale = new Vector2( sW / width, h / height );
            }
        }
    }
}
