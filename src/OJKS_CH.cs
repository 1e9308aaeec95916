using System;

namespace LinkWave
{
    /// <summary>
    /// 各測定チャンネルのヘッダーとデータ
    /// </summary>
    public struct OJKS_CH
    {
        public bool AutoZeroSft;    //自動ゼロシフト
        public char[] Name;         //チャンネル名
        public char[] Unit;         //単位
        public float Range;         //ﾚﾝｼﾞ
        public int Cal;             //ｽｹｰﾙ
        public float Rperc;         //ﾃﾞｰﾀ１ｶｳﾝﾄ当りの値
        public int Tokusei;         //ﾁｬﾝﾈﾙ特性
        public int Zero;            //ゼロ点位置
        public int Max;
        public int Min;
        public float Gain;
        /// <summary>
        /// Signed value of Max or Min, whichever lies farther from zero: Max 50 and Min -80 give
        /// -80.
        /// </summary>
        public int Amax;            //ゼロから遠い方の値
        public char[] Title;
        public Int32[] Data;        //データ
    }
}
