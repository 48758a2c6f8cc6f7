/*
 * Applies head and body material numbers to a rabbit carried over from an earlier scene. Update
 * polls each frame for the object at usagi_path under this transform until it is found. It then
 * calls SetMaterial if the object has BaseUsagiDesignPattern and removes this component.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
// 前シーンから引き継いだ際の設定切り戻し処理
//-----------------------------------------------------------------------------
public class BaseUsagiSetupGraphics : MonoBehaviour {

    private bool setup;
	public int head_mat_no;     // 設定するマテリアル番号
	public int body_mat_no;     // 設定するマテリアル番号
    public string usagi_path = "Move_Ch01(Clone)/Move_Ch_Point/Move_Ch_Rotate/offset_char/mon0000a(Clone)";

    //-----------------------------------------------------------------------------
    // 更新
    //-----------------------------------------------------------------------------
    void Update()
    {
        if (!setup)
        {
            Transform usagi = this.transform.FindChild(usagi_path);
            if (usagi != null)
            {
                BaseUsagiDesignPattern content = usagi.GetComponent<BaseUsagiDesignPattern>();
                if (content != null)
                {
                    content.SetMaterial(head_mat_no, body_mat_no);
                }
                // setup is set and the component destroyed once the path resolves, even when the
                // object has no BaseUsagiDesignPattern.
                setup = true;
                Destroy(this);
            }
        }
    }
}
