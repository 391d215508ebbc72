namespace RenneRo.Lang
{
    /// <summary>
    /// 
    /// Класс для языков (их тоже можно было бы сделать вынесением в файлик, но я решил так оставить)
    /// 
    /// </summary>
    public class ValuesLangClass
    {
        // имя
        public string Name { get; set; }
        // занчение
        public string Value { get; set; }

        /// <param name="Name">Имя</param>
        /// <param name="Value">Значение</param>
        public ValuesLangClass(string Name, string Value)
        {
            // Lookups match Name with ==, case-sensitive, and take the first hit, so a later
            // duplicate is never used.
            this.Name = Name;
            this.Value = Value;
        }
    }
}
