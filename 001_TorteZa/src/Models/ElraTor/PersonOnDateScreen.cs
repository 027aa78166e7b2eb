/*
 * Field-only record: id, name, age, image file path, photo count.
 */
namespace TorteZa.Models.ElraTor
{
    public class PersonOnDateScreen
    {
        public int Id;

        public string Name;
        public int Age;

        public string ImgFilePath;
        public int PhotoCount;
    }
}
