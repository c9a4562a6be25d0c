// Stand-in: the face-recognition server SDK's entities (Genetec SDK). The program uses the
// camera entity, to say which camera a face-matching alarm came from.
namespace ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities
{
    /// <summary>
    /// カメラ
    /// </summary>
    public class Camera
    {
        /// <summary>カメラリストID（グローバルでない場合は ユニットID2桁＋論理ID5桁）</summary>
        public uint CamListId { get; set; }
    }
}
