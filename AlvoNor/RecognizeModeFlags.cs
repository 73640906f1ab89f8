using System.Windows.Interop;
using System.Windows;
namespace AlvoNor
{
    /// <summary>
    /// Direction values use bits 0x1000 and 0x2000, above every language and character-set value in
    /// this file.
    /// </summary>
    public enum RecognizeDirection : int
    {
        HORIZONTAL_LINE = 0x1000,              //横向排列
        VERTICATL_LINE = 0x2000,               //直向排列
        /// <summary>
        /// Both direction bits set together: 0x1000 | 0x2000 = 0x3000.
        /// </summary>
        AUTOMATIC_LINE = 0x3000                //自动分析
    }

	/// <summary>
	/// Languages run from 1 to 32, so they all stay below 0x80, the lowest flag value used by the
	/// other enums here.
	/// </summary>
	public enum RecognizeLang : int
	{
		TRADITIONAL_MODE = 1,                 //繁体中文
		SIMPLIFIED_MODE = 2,                  //简体中文
		JAPAN_MODE = 3,                       //日文
		KOREA_MODE = 4,                       //韩文
		ENGLISH_MODE = 5,                     //英文
		FRANCE_MODE = 6,                      //法文
		GERMAN_MODE = 7,                      //德文
		HOLLAND_MODE = 8,                     //荷兰语
		ITALY_MODE = 9,                       //意大利语
		SPAIN_MODE = 10,                      //西班牙语
		SWEDEN_MODE = 11,                     //瑞典语 
		PORTUGAL_MODE = 12,                   //葡萄牙语 
		NORWAY_MODE = 13,                     //挪威语 
		DENMARK_MODE = 14,                    //丹麦语 
		FINLAND_MODE = 15,                    //芬兰语 
		TURKY_MODE = 16,                      //土耳其语 
		RUSSIA_MODE = 17,                     //俄语 
		POLAND_MODE = 18,                     //波兰语
	    HUNGARY_MODE = 19,                    //匈牙利语
        SLOVENIA_MODE = 20,                   //斯洛纹尼亚语
		ROMANIA_MODE = 21,                    //罗马尼亚语
		CZECH_MODE = 22,                      //捷克语
		SLOVAKIA_MODE = 23,                   //斯洛伐克语
		CROATIA_MODE = 24,                    //克罗地亚语
		GREEK_MODE = 25,                      //希腊语
        OCRAB_MODE = 26,                      //识别票据专用语言
		INDONESIA_MODE = 27,                  //印度尼西亚语
		ARABIC_MODE = 28,                     //阿拉伯语
		MICR_MODE = 29,                       //MICR 磁性墨水字符(仅限金融行业与 “G06-Micr.dll” 搭配使用)
		VIETNAM_MODE = 30,                    //Vietnam 越南
		MALAYSIA_MODE = 31,                   //Malaysia 马来西亚
		THAI_MODE = 32                        //Thai 泰国
	}

	/// <summary>
	/// These and the OtherMode values are single bits from 0x10000 up, clear of all the lower
	/// ranges.
	/// </summary>
	public enum ChineseCharset : int
	{
        USE_SECONDARY_CHARSET = 0x10000,       //0X10000 套用次繁符集
        USE_HK_CHARSET = 0x20000,             //0X20000 套用港澳繁体字符
        USE_KOR_HZ_CHARSET = 0x20000
	}

    public enum ChineseOutput : int
    {
        OUTPUTCODE_CONVERT = 0x80              //0X80 转换成Unicode字符输出
    }

    /// <summary>
    /// Character-set values occupy bits 0x0100 to 0x0800, between the output flag and the direction
    /// bits.
    /// </summary>
    public enum RecognizeType : int
    {
        CHAR_SET_CHINESE = 0x0100,             //识别中文字符
        CHAR_SET_ENGLISH = 0x0200,             //识别英文字母
        CHAR_SET_DIGITAL = 0x0400,             //识别数字字符
        CHAR_SET_SYMBOL = 0x0800,              //识别符号字符
        CHAR_SET_HEX = 0x0800,                 //识别十六进位数字符
    }
    public enum OtherMode : int
    {
        AUTO_MODE = 0x40000,                   //启动其他语系模式，使能预设格式识别对特殊文件,如处理票据，身份证，帐卡等
        OUTPUT_LINE_DELIMITER = 0x80000,       //控制使用";"作为换行符
    }

}
