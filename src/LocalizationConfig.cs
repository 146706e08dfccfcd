/*
 * Unity asset, creatable from the editor's Create menu, that holds one text asset per language;
 * iLoc reads the matching one when it loads a language.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Example Studio/Scriptable Objects/LocalizationConfig")]
// Description: Config asset for the localization text files.
public class LocalizationConfig : ScriptableObject
{
	public TextAsset TextArabic;
	public TextAsset TextChinese;
	public TextAsset TextEnglish;			
	public TextAsset TextFrench;
	public TextAsset TextGerman;
	public TextAsset TextItalian;
	public TextAsset TextJapanese;			
	public TextAsset TextPortuguese;			
	public TextAsset TextRussian;						
	public TextAsset TextSpanish;			
	public TextAsset TextTurkish;

}
