/*
 * Computes the standard reflected CRC-32 checksum of a byte array. The constructor fills a
 * 256-entry lookup table once from the polynomial 0xEDB88320, and Calc then folds in one input
 * byte per table lookup.
 */
namespace calvaVan.Common
{
    /// <summary>
    /// CRC32を作成するためのクラス
    /// </summary>
    public class CRC32
    {
        #region 定数
        const int _tABLE_LENGTH = 256;
        #endregion

        #region 内部変数
        //テーブル
        uint[] _crcTable;
        #endregion

        #region デフォルトコンストラクタ
        /// <summary>コンストラクタ</summary>
        public CRC32()
        {
            BuildCRC32Table();
        }
        #endregion

        #region テーブル作成
        /// <summary>CRC32作成のためのテーブルを作成する</summary>
        void BuildCRC32Table()
        {
            _crcTable = new uint[_tABLE_LENGTH];
            for (uint i = 0; i < _tABLE_LENGTH; i++)
            {
                uint r = i;
                for (int j = 0; j < 8; j++)
                {
                    // Each of the eight steps shifts right and XORs in the polynomial when the
                    // dropped low bit was 1, so entry i ends up as the CRC remainder of the single
                    // byte i.
                    r = (r & 1) == 0 ? r >> 1 : 0xEDB88320 ^ (r >> 1);
                }
                _crcTable[i] = r;
            }
        }
        #endregion

        #region CRC計算
        /// <summary>CRC32を算出する</summary>
        /// <param name="buf">対象バイト配列</param>
        /// <returns>CRC</returns>
        public uint Calc(byte[] buf)
        {
            uint tmp = 0xFFFFFFFF;
            for (int i = 0; i < buf.Length; i++)
            {
                // The low byte of the running value XOR the input byte picks the table entry,
                // which is combined with the remaining 24 bits shifted down.
                tmp = _crcTable[((int)(tmp) ^ buf[i]) & 0xff] ^ (tmp >> 8);
            }
            // The final inversion undoes the all-ones start, so an empty array yields 0.
            return (uint)(tmp ^ 0xFFFFFFFF);
        }
        #endregion
    }
}
