namespace RenneRo.Lang
{
    /// <summary>
    /// Класс для ItemModel элементов
    /// </summary>
    public class ItemModel
    {
        /// <summary>
        /// Картинка
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Текст элемента
        /// </summary>
        public string Text { get; set; }
    }
}
