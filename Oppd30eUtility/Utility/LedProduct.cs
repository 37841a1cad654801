namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// ライトモジュールのシリーズ情報(リソースLEDのCSV 1行: Id,Name,Power,Color)
    /// </summary>
    public class LedProduct
    {
        /// <summary>
        /// Id is matched against the low 11 bits of the device id and must be unique.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 電力[W]、無い場合は"-"
        /// </summary>
        public string Power { get; set; }
        /// <summary>
        /// 発光色 W/R/B
        /// </summary>
        public string Color { get; set; }
    }
}
