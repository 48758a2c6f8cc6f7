/*
 * Turns an object's public fields into JSON text and back by reflection: each field name is the
 * key, and the field's type code decides how the value is written or read. Serialize writes
 * strings, ints, floats, booleans as 0 or 1, and List<object> fields, leaving out an int field
 * named id when it is 0. Deserialize reads keys through JsonParseUtil and leaves a field untouched
 * when its key yields nothing, so field initialiser defaults survive missing keys.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Reflection.Obfuscation(Exclude=true)]
public class jsonParser : ObjectBase{
    
    public jsonParser(){
    }
    //-------------------------------------------------------------------------------------
    public jsonParser(Dictionary<string,object>dic){
        // A subclass's field initialisers have already run when this body executes, so parsed
        // values replace the defaults rather than being reset by them.
        this.Deserialize(dic);
    }
    //-------------------------------------------------------------------------------------
    public jsonParser(string text){
        this.Deserialize(text);
    }
    
    //-------------------------------------------------------------------------------------
    string ConvertValue(string key,object value){
        // Writes "key":value using the value's ToString, so the caller must add any quotes.
        return "\""+key+"\":"+value.ToString();
    }
    //-------------------------------------------------------------------------------------
    string ConvertList(string key,object value){
        // Null elements become null, integers are written bare and strings are quoted; elements of
        // any other type write nothing.
        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        List<object> arr = value as List<object>;
        for(int ii=0; ii<arr.Count; ii++){
            object v=arr[ii];
            if(v==null){
                strb.Append("null");
            }
            else{
                System.TypeCode tc = System.Type.GetTypeCode(v.GetType());
                switch(tc){
                case System.TypeCode.Int16:
                case System.TypeCode.Int32:
                case System.TypeCode.Int64:
                    strb.Append(v.ToString());
                    break;
                case System.TypeCode.String:
                    strb.Append("\"");
                    strb.Append(v.ToString());
                    strb.Append("\"");
                    break;
                }
            }
            
            if(ii<(arr.Count-1)){
                strb.Append(",");
            }
        }
        return ConvertValue( key, "["+strb.ToString()+"]" );
    }
    //-------------------------------------------------------------------------------------
    string ConvertString(string key,string value){
        // Empty and null strings both become JSON null, so an empty string reads back as null
        // rather than empty.
        if(string.IsNullOrEmpty(value) ){
            return ConvertValue( key,"null" );
        }
        return ConvertValue( key,"\""+value+"\"" );
    }
    //-------------------------------------------------------------------------------------
    virtual public string Serialize(){
        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        System.Reflection.FieldInfo[] infos = this.GetType().GetFields();
        
        bool      bThisValid = true;
        
        strb.Append("{");
        for(int ii=0; ii<infos.Length; ii++){
            System.Reflection.FieldInfo finfo = infos[ii];
            
            bThisValid = true;
            
            var tc = System.Type.GetTypeCode( finfo.FieldType);
            
            
            //idが０なら送らない <GAMETUNE-6479>
            if(	(finfo.Name == "id") && (tc == System.TypeCode.Int32) ) {
            	int _id = (int)finfo.GetValue(this);
            	if(_id == 0) {
            		bThisValid = false;
            		continue;
            	}
            }
            
            switch(tc){
            case System.TypeCode.String:
                strb.Append( ConvertString( finfo.Name, (string)finfo.GetValue(this) ) );
                break;
            case System.TypeCode.Int16:
            case System.TypeCode.Int32:
            case System.TypeCode.Int64:
                strb.Append( ConvertValue( finfo.Name, (int)finfo.GetValue(this) ) );
                break;
            case System.TypeCode.Single:
                strb.Append( ConvertValue( finfo.Name, (float)finfo.GetValue(this) ) );
                break;
            case System.TypeCode.Boolean:
                {
                    bool v = (bool)finfo.GetValue(this);
                    // Booleans are written as 1 or 0, which matches the greater-than-zero check in
                    // Deserialize.
                    int value = v ? 1 : 0;
                    strb.Append( ConvertValue( finfo.Name, value ) );                    
                }
                break;
            case System.TypeCode.Object:
                {
                    //type=List<object>のシリアライズ
                    if (finfo.FieldType == typeof(List<object>) ){
                        strb.Append( ConvertList( finfo.Name, finfo.GetValue(this) ) );
                    }
                }
                break;

            }
            // A comma follows every written field except the last entry in the field array.
            if(bThisValid){
                if(ii<(infos.Length-1)){
                    strb.Append(",");
                }
            }
        }
        strb.Append("}");        
        
        return strb.ToString();
    }
    //-------------------------------------------------------------------------------------
    public void Deserialize(Dictionary<string,object>dic){
        System.Reflection.FieldInfo[] infos = this.GetType().GetFields();
        
        foreach(var finfo in infos ){
            var tc = System.Type.GetTypeCode( finfo.FieldType);
            
            switch(tc){
            case System.TypeCode.String:
                {
                    // When the lookup returns null, the field keeps its current value.
                    string v = JsonParseUtil.GetString( dic, finfo.Name);
                    if(v!=null){
                        finfo.SetValue( this, v );
                    }
                }
                break;
            case System.TypeCode.Int16:
            case System.TypeCode.Int32:
            case System.TypeCode.Int64:
                {
                    int? v = JsonParseUtil.GetInt( dic, finfo.Name);
                    if(v!=null){
                        finfo.SetValue( this, v.Value );
                    }
                }
                break;
             case System.TypeCode.Single:
                {
                    float? v = JsonParseUtil.GetFloat( dic, finfo.Name);
                    if(v!=null){
                        finfo.SetValue( this, v.Value );
                    }
                }
                break;
            case System.TypeCode.Boolean:
                {
                    int? v = JsonParseUtil.GetInt( dic, finfo.Name);
                    if(v!=null){
                        // Any positive int reads as true: 2 gives true, while 0 or -1 gives false.
                        bool value = (v.Value>0);
                        finfo.SetValue( this, value );
                    }
                }
                break;
            case System.TypeCode.Object:
                {
                    //type=List<object>のデシリアライズ
                    if( dic.ContainsKey(finfo.Name)
                        && (finfo.FieldType == typeof(List<object>) ) ){
                        // The list object from the dictionary is stored as it is, not copied.
                        finfo.SetValue( this, dic[finfo.Name] );
                    }
                }
                break;
            }
        }
    }
    //-------------------------------------------------------------------------------------
    public void Deserialize(string text) {
        // If the root is not a JSON object, every field stays unchanged.
        object jsonRoot = MiniJSON.Json.Deserialize(text);
        
        var dic = jsonRoot as Dictionary<string,object>;
        if(dic!=null){
            this.Deserialize( dic );
        }
    }

}
