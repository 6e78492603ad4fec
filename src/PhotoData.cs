using UnityEngine;

namespace PolaroidCompany
{
    /// <summary>
    /// 사진 한 장이 보내지고 저장되는 내용. Fields, not properties, because PolaroidNet reads
    /// straight into `out d.field` of a default value.
    /// </summary>
    internal struct PhotoData
    {
        public int photoId;
        public float developSeconds;
        public double developStart;    // server time when developing began
        public byte[] jpg;
        public byte[] overlay;         // PNG of the drawing layer, empty when nothing was drawn
        public string stickers;        // Sticker.Encode text
        public bool onWall;
        public Vector3 wallPos;
        public Quaternion wallRot;
    }
}
