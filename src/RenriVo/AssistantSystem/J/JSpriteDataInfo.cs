/*
 * Turns an atlas description into mesh data. For each frame it computes the four corners of a flat
 * quad and the four matching texture coordinates, and stores them on the frame object. The manager
 * fills the fields and lists, then calls PreCalcVertexInfo once, so quads can use the arrays
 * directly. Release drops the arrays and both lists.
 */
#region NAMESPACES
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.JTransform;
#endregion

namespace RenriVo.AssistantSystem.J {
    public class JSpriteDataInfo {
		public string _texturePackerXmlPath = string.Empty;
		public string _goDeepName = string.Empty;
		/// <summary>
		/// Atlas size in pixels; the UV step divides by these, so both must be non-zero.
		/// </summary>
		public int _width;
		public int _height;
		public List<JSprite.JSpriteInfo> _listSpriteInfo;
		public List<JSprite.JSpriteAnimationInfo> _listAnimationInfo;

		public void PreCalcVertexInfo() {
			if( _listSpriteInfo == null ){ return; }
			for( int i = 0; i < _listSpriteInfo.Count; i++ ) {
				PreSetSpriteInfo( _listSpriteInfo[i] );
			}
		}

		/// <summary>
		/// Builds the frame's quad in the XZ plane with y always 0, mapping the longer side of the
		/// reference size to one unit. Corners and UVs both run bottom-left, top-left, top-right,
		/// bottom-right.
		/// </summary>
		private void PreSetSpriteInfo( JSprite.JSpriteInfo jSpriteInfo ) {
			// 사전정보
			float spriteWidth = jSpriteInfo.width;
			float spriteHeight = jSpriteInfo.height;
			float oWidth = jSpriteInfo.oWidth;
			float oHeight = jSpriteInfo.oHeight;
			float oX = jSpriteInfo.oX;
			float oY = jSpriteInfo.oY;

			// Vertex
			float retinaSpriteWidth, retinaSpriteHeight;
			float retinaScaleX, retinaScaleY;
			float setVertX, setVertY;
			float retinaOriginSpriteWidth = 1;
			float retinaOriginSpriteHeight = 1;
			// Example without rotation: original size 200x100 and a trimmed piece of 100x50 at oX
			// 20, oY 10. This gives a height ratio of 0.5, a quad of 0.5 by 0.25 and 0.005 units
			// per pixel, so setVertX is -0.15 and setVertY is -0.05. The quad spans x -0.4..0.1
			// and z -0.05..0.2 inside the original's -0.5..0.5 by -0.25..0.25 box, and oY counts
			// down from the top.
			if( jSpriteInfo.trim ) {
				// Retina 대응
				if( oWidth > oHeight ) {
					retinaOriginSpriteHeight = ( float )oHeight / ( float )oWidth;
				}
				else if( oHeight > oWidth ) {
					retinaOriginSpriteWidth = ( float )oWidth / ( float )oHeight;
				}

				// N배율 대입
				if( jSpriteInfo.rotate ) {
					retinaSpriteWidth = ( float )spriteHeight / ( float )oWidth * retinaOriginSpriteWidth;
					retinaSpriteHeight = ( float )spriteWidth / ( float )oHeight * retinaOriginSpriteHeight;
					retinaScaleX = retinaSpriteWidth / spriteHeight;
					retinaScaleY = retinaSpriteHeight / spriteWidth;
					setVertX = retinaScaleX * ( ( ( float )oX - ( oWidth - ( oX + spriteHeight ) ) ) * 0.5f );
					setVertY = retinaScaleY * ( ( ( float )oHeight * 0.5f ) - ( oY + spriteWidth ) );
				}
				else {
					retinaSpriteWidth = ( float )spriteWidth / ( float )oWidth * retinaOriginSpriteWidth;
					retinaSpriteHeight = ( float )spriteHeight / ( float )oHeight * retinaOriginSpriteHeight;
					retinaScaleX = retinaSpriteWidth / spriteWidth;
					retinaScaleY = retinaSpriteHeight / spriteHeight;
					setVertX = retinaScaleX * ( ( ( float )oX - ( oWidth - ( oX + spriteWidth ) ) ) * 0.5f );
					setVertY = retinaScaleY * ( ( ( float )oHeight * 0.5f ) - ( oY + spriteHeight ) );
				}

				// 미러
				if( jSpriteInfo.mirror ) { setVertX = -setVertX; }

				jSpriteInfo.arrVt3Vert = new Vector3[]{
					new Vector3( setVertX + -retinaSpriteWidth * 0.5f, 0, setVertY ),
					new Vector3( setVertX + -retinaSpriteWidth * 0.5f, 0, setVertY + retinaSpriteHeight ),
					new Vector3( setVertX +  retinaSpriteWidth * 0.5f, 0, setVertY + retinaSpriteHeight ),
					new Vector3( setVertX +  retinaSpriteWidth * 0.5f, 0, setVertY )
				};
			}
			else {
				// Retina 대응
				if( spriteWidth > spriteHeight ) { retinaOriginSpriteHeight = ( float )spriteHeight / ( float )spriteWidth; }
				else if( spriteHeight > spriteWidth ) { retinaOriginSpriteWidth = ( float )spriteWidth / ( float )spriteHeight; }

				jSpriteInfo.arrVt3Vert = new Vector3[]{
					new Vector3( -0.5f * retinaOriginSpriteWidth, 0, -0.5f * retinaOriginSpriteHeight ),
					new Vector3( -0.5f * retinaOriginSpriteWidth, 0,  0.5f * retinaOriginSpriteHeight ),
					new Vector3(  0.5f * retinaOriginSpriteWidth, 0,  0.5f * retinaOriginSpriteHeight ),
					new Vector3(  0.5f * retinaOriginSpriteWidth, 0, -0.5f * retinaOriginSpriteHeight )
				};
			}

			// UV
			float uvX = ( float )( jSpriteInfo.x ) / ( float )_width;
			float uvY = ( float )( jSpriteInfo.y ) / ( float )_height;
			float uvWidth = spriteWidth / _width;
			float uvHeight = spriteHeight / _height;
			Vector2[] uvs = new Vector2[4];
			// The corners sample the atlas rectangle a quarter turn round, undoing the packing
			// rotation.
			if( jSpriteInfo.rotate ) {
				uvs[0] = new Vector2( uvX, 1f - uvY );
				uvs[1] = new Vector2( uvX + uvWidth, 1f - uvY );
				uvs[2] = new Vector2( uvX + uvWidth, 1f - ( uvY + uvHeight ) );
				uvs[3] = new Vector2( uvX, 1f - ( uvY + uvHeight ) );
			}
			else {
				uvs[0] = new Vector2( uvX, 1f - ( uvY + uvHeight ) );
				uvs[1] = new Vector2( uvX, 1f - uvY );
				uvs[2] = new Vector2( uvX + uvWidth, 1f - uvY );
				uvs[3] = new Vector2( uvX + uvWidth, 1f - ( uvY + uvHeight ) );
			}

			// 미러
			if( jSpriteInfo.mirror ) {
				Vector2 uv = uvs[0];
				uvs[0] = uvs[3];
				uvs[3] = uv;
				uv = uvs[1];
				uvs[1] = uvs[2];
				uvs[2] = uv;
			}
			jSpriteInfo.arrVt2UV = uvs;
		}

		/// <summary>
		/// Afterwards both lists are null, so PreCalcVertexInfo does nothing until new lists are
		/// set. Frame objects held elsewhere lose their arrays as well.
		/// </summary>
		public void Release() {
			// SpriteInfo
			if( _listSpriteInfo != null ) {
				for( int i = 0; i < _listSpriteInfo.Count; ++i ) {
					_listSpriteInfo[i].arrVt2UV = null;
					_listSpriteInfo[i].arrVt3Vert = null;
				}
				_listSpriteInfo.Clear();
			}
			if( _listAnimationInfo != null ) {
				_listAnimationInfo.Clear();
			}
			_listSpriteInfo = null;
			_listAnimationInfo = null;
		}
    }
}
