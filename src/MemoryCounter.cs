/*
 * Keeps a running byte estimate for registered objects. Add sizes an object with CalcByte and
 * records it once, Remove subtracts the recorded size, and Dump lists each entry against a total
 * the caller passes in. CalcByte picks a rule by runtime type and recurses for arrays, sprites and
 * fonts. It returns -1 for types it cannot size, which Add treats as "do not register". Remove
 * subtracts the size stored at Add time, not a fresh measurement, so the total stays consistent
 * even if the object changes after registration.
 */
using UnityEngine;
using System.Collections.Generic;


//------------------------------------------------------------------------------
// MemoryCounter
//   メモリ消費量を計測するためのクラスです
//------------------------------------------------------------------------------
public class MemoryCounter {
    //--------------------------------------------------------------------------
    // プロパティ

    // Totalバイト数
    private int _totalMemory;
    /// <summary>
    /// Sum of the sizes held in the dictionary. It is changed only by Add and Remove, each time
    /// together with a dictionary change, so it equals the sum of the dictionary values.
    /// </summary>
    public int totalMemory{
        get{ return _totalMemory;}
        private set{ _totalMemory = value;}
    }

    // メモリで管理しているObjectのdictionary
    private Dictionary<object, int> dict = new Dictionary<object, int>();
    

    //--------------------------------------------------------------------------
    // 機能メソッド
    
    //--------------------------------
    // Resultを登録します
    //--------------------------------
    public int Add(object obj){
        if(obj == null){ return 0;}  // nullだったら登録しない
        // An object already registered is not measured again. The call returns 0 and the total is
        // unchanged, so adding the same object twice counts it once.
        if(dict.ContainsKey(obj)){}  // dictにあったら登録しない
        else{
            int byteSize = CalcByte(obj);
            // A negative size means CalcByte could not size the type, or an array of such values,
            // so the object is left unregistered and 0 is returned. Objects measured at 0 bytes
            // are still registered.
            if(byteSize >= 0){
                totalMemory += byteSize;
                dict.Add(obj, byteSize);
                return byteSize;
            }
        }
        return 0;
    }
    
    //--------------------------------
    // Resultを削除します
    //--------------------------------
    public int Remove(object obj){
        if(obj == null){ return 0;}  // nullだったら対象外
        if(dict.ContainsKey(obj)){
            // Subtracts the size recorded at Add time rather than recomputing it.
            int byteSize = dict[obj];
            totalMemory -= byteSize;
            dict.Remove(obj);
            return byteSize;
        }
        return 0;
    }
    
    //--------------------------------
    // 内部メモリのバイト数を取得します
    //--------------------------------
    public static int CalcByte(object obj){
        if(obj == null){ return 0;}
        
        // Nullチェック/型チェック
        var type = obj.GetType();
        
        // [配列]
        // を取ってサイズから判断する
        if(type.IsArray){
            System.Array sa = (System.Array)obj;
            if(sa != null && sa.Length > 0){
                // Sizes the array from its first element only, treating every element as the same
                // size: a byte[] of 1024 gives 1 * 1024 = 1024. A null first element gives 0 and
                // an unsized element type gives a negative product. An empty array matches no
                // later branch and returns -1.
                int perSize = CalcByte(sa.GetValue(0));
                return perSize * sa.Length;
            }
        }
        
        // [Texture2D][RenderTexture]
        // 二つは同時には使われないようなので分けなくても良さそう。エンジン依存。
        if(type == typeof(Texture2D)){
            Texture2D tex2d = (obj as Texture2D);
            int byteSize = PictureUtil.CalculateTextureSizeBytes(tex2d);
            return byteSize;
        }else if(obj is Texture){  // Renderコンポーネントにアタッチされるテクスチャ
            Texture tex = (obj as Texture);
            int byteSize = PictureUtil.CalculateTextureSizeBytes(tex);
            return byteSize;
        }
        // [Mesh]
        else if(type == typeof(Mesh)){
            Mesh m = (obj as Mesh);
            // Per-vertex estimates assume 12-byte positions and normals, 16-byte tangents and
            // 4-byte colors. A mesh with 100 vertices and no other data comes to 100 * (12 + 12 +
            // 16 + 4) = 4400 bytes.
            int t = 0;
            t += m.vertexCount * 12;    // vertices
            t += m.vertexCount * 12;    // normals
            t += m.vertexCount * 16;    // tangents
            t += m.vertexCount * 4;     // colors
            t += m.triangles.Length * 4;// triangles
            t += m.uv.Length * 8;       // uvs
            t += m.uv1.Length * 8;      // uv2s
            t += m.uv2.Length * 8;      // uv3s
            t += m.bindposes.Length * 64;// bindposes
            t += m.boneWeights.Length * 32;// boneweights
            
            return t;
        }else if(type == typeof(GenerateTerrainMesh.MeshData)){
            GenerateTerrainMesh.MeshData md = (obj as GenerateTerrainMesh.MeshData);
            int t = 0;
            t = md.size;                // セットしたときにサイズを測っているのでそれを取ろう
            return t;
        }else if(type == typeof(TerrainObjectMng)){
            TerrainObjectMng tm = (obj as TerrainObjectMng);
            int t = 0;
            t = tm.GetTreeInstancesUsingMemory();   // セットしたときにサイズを測っているのでそれを取ろう
            return t;
        }

        // Spriteの元になっているのはテクスチャなので、テクスチャサイズをとろう
        else if(type == typeof(Sprite)){
            Sprite sprite = (obj as Sprite);
            // A sprite is charged the full size of its texture, so several sprites from one atlas
            // each report the whole atlas.
            return CalcByte(sprite.texture);
        }
        // Fontのテクスチャも考慮しよう
        else if(type == typeof(Font)){
            Font font = (obj as Font);
            // A font is charged through its material's main texture; a font without a material
            // counts as 0.
            if(font.material != null)return CalcByte(font.material.mainTexture);
            else return 0;
        }

        // byteは1バイト
        else if(type == typeof(byte)){
            return 1;
        }
        // -1 marks any type not handled above and tells Add to skip the object.
        return -1;
    }


    //--------------------------------
    // 管理分のメモリサイズをダンプします
    //--------------------------------
    public string Dump(int total){
        string ret = string.Empty;
        foreach(var pair in dict){
            // Percentages are taken against the passed total, not totalMemory, and rounded to the
            // nearest integer: 256 bytes of 1024 prints 25.
            ret += pair.Key.ToString() + "\t[\t" + pair.Value + "\t/\t" + total + "\t(\t" + Mathf.RoundToInt(1.0f * 100 * pair.Value / total) + "\t%)]\n";
        }
        return ret;
    }
}
