/*
 * Names the three formats that a file read as a recording can have.
 */
namespace LinkWave
{
    /// <summary>
    /// 読み込んだファイルの形式
    /// </summary>
    public enum formatType
    {
        BTLBIN,
        Datol100,
        DADISP
    }
}
