/*
 * Runs a single cook icon effect as a layout. StartEffect loads the icon sprite and waits for it,
 * then Init builds a sprite object above the given position. Update counts the display time down,
 * slides the icon down during the last 70% of that time and fades it out over the last 25%.
 * destroy releases the sprite, removes the object and runs the end callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.BattleUI;

public class euiBattleCookIcon : euiLayout
{
    private const float MoveDistance = 20.0f;

    private float MoveStartSeconds
    {
        get
        {
            return GAMEDEFINE.BATTLE_COOK_EFFECT_DISP_SECONDS * 0.7f;
        }
    }

    private float AlphaOutSeconds
    {
        get
        {
            return GAMEDEFINE.BATTLE_COOK_EFFECT_DISP_SECONDS * 0.25f;
        }
    }

    private string iconName;
    private EarthUISprite cookIconSprite;
    private Transform cookIconTrans;
    private float dispSeconds;
    private Action onDispEndAction;
    private float deltaMove;

    public void Load(string iconName)
    {
        // Any previously loaded sprite is released before switching names; an empty name leaves
        // the layout with nothing loaded.
        if (!string.IsNullOrEmpty(this.iconName))
        {
            base.UnloadSprite(ref this.iconName);
        }
        this.iconName = iconName;
        if (string.IsNullOrEmpty(iconName))
        {
            return;
        }
        base.LoadSprite(iconName);
    }

    public void Init(Vector3 position, Vector3 scale, int depth, Action onDispEndAction)
    {
        if (!this.isLoaded)
        {
            return;
        }

        // The rise height scales with the window: with scale.y 1.5 the icon starts 30 units above
        // position.
        float dis = MoveDistance * scale.y;

        cookIconSprite = uiUtil.CreateSpriteObject("CookIcon", this.gameObject, uiUtil.GetSprite(iconName));
        cookIconTrans = cookIconSprite.transform;

        cookIconTrans.localPosition = position + new Vector3(0, dis, 0);
        cookIconTrans.localScale = scale;
        uiUtil.SetDepthMin(cookIconTrans, depth);

        Vector2 spriteSize = new Vector2(cookIconSprite.width, cookIconSprite.height);
        spriteSize *= 0.5f;

        // ※サムネイルサイズが2倍あるので半分に落とす.
        uiUtil.SetSpriteSize(cookIconSprite, (int)spriteSize.x, (int)spriteSize.y);

        this.dispSeconds = GAMEDEFINE.BATTLE_COOK_EFFECT_DISP_SECONDS;
        this.onDispEndAction = onDispEndAction;
        // The speed is set so that moving for the whole display time would cover dis. Only the
        // last 70% is moved, so the icon ends 0.3 × dis above position, e.g. 6 units when dis is
        // 20.
        deltaMove = dis / GAMEDEFINE.BATTLE_COOK_EFFECT_DISP_SECONDS;
    }

    /// <param name="iconId"> 指定する料理アイコンのID </param>
    /// <param name="position"> 親オブジェクトからのポジションオフセット </param>
    /// <param name="scale"> 親オブジェクトからのスケール </param>
    /// <param name="depth"> 親オブジェクトからのデプスオフセット </param>
    /// <param name="onDispEndAction"> エフェクト表示終了時に実行する処理 </param>
    public IEnumerator StartEffect(string iconId, Vector3 position, Vector3 scale, int depth, Action onDispEndAction)
    {
        this.Load(iconId);

        while (!this.isLoaded)
        {
            yield return 0;
        }

        if (this.isError)
        {
            this.destroy();
            yield break;
        }

        this.Init(position, scale, depth, onDispEndAction);
        this.Disp();
    }

    public void Update()
    {
        // Nothing runs until Init has created the sprite, so frames spent loading leave the layout
        // idle.
        if (cookIconSprite == null || cookIconTrans == null)
        {
            return;
        }

        if (this.dispSeconds >= 0.0f)
        {
            this.dispSeconds -= Earth.Battle.Time.deltaTime;

            Vector3 cookIconPosition;

            if (this.dispSeconds <= MoveStartSeconds)
            {
                cookIconPosition = cookIconTrans.localPosition;
                cookIconPosition.y -= deltaMove * Earth.Battle.Time.deltaTime;
                cookIconTrans.localPosition = cookIconPosition;
            }

            if (this.dispSeconds <= AlphaOutSeconds)
            {
                // dispSeconds / AlphaOutSeconds falls from 1 to 0, so alpha goes from opaque to
                // transparent; halfway through the fade alpha is 0.5.
                cookIconSprite.alpha = Mathf.Lerp(0f, 1f, this.dispSeconds / AlphaOutSeconds);
            }
        }
        else
        {
            this.destroy();
        }
    }

    public void destroy()
    {
        this.Unload();
        GameObject.Destroy(this.gameObject);
        if (this.onDispEndAction != null)
        {
            this.onDispEndAction();
        }
    }

    public override void Unload()
    {
        if (!string.IsNullOrEmpty(iconName))
        {
            this.UnloadSprite(ref iconName);
        }

        if (cookIconSprite != null)
        {
            GameObject.Destroy(cookIconSprite.gameObject);
            cookIconSprite = null;
        }

        base.Unload();
    }

    public override bool isLoaded
    {
        get
        {
            // With no icon name, both isLoaded and isError report false.
            if (string.IsNullOrEmpty(iconName))
            {
                return false;
            }

            return this.IsLoadedSprite(iconName);
        }
    }

    public override bool isError
    {
        get
        {
            if (string.IsNullOrEmpty(iconName))
            {
                return false;
            }

            return this.IsErrorSprite(iconName);
        }
    }

    public override void ChangeLoadPriority(int pri)
    {
        if (string.IsNullOrEmpty(iconName))
        {
            return;
        }

        euiLayoutBase.ChangeSpriteLoadPriority(iconName, pri);
    }
}
