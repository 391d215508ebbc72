using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenneRo
{
    /// <summary>
    /// Класс для чтения и записи INI-файла ([section], затем строки key=value).
    /// Имена секций и ключей сравниваются без учета регистра, как в Windows.
    /// </summary>
    public class INIClass
    {
        private string path;

        public INIClass(string path)
        {
            this.path = path;
        }

        // Есть ли ключ в секции
        public bool KeyExists(string key, string section)
        {
            return FindKey(ReadLines(), key, section, out _) >= 0;
        }

        // Чтение значения ключа (не больше size-1 символов, как GetPrivateProfileString)
        public string ReadString(string key, string section, int size, string defaultValue)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section, out _);
            string value = defaultValue;
            if (index >= 0)
            {
                value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
            return value.Length < size ? value : value.Substring(0, Math.Max(size - 1, 0));
        }

        // Запись значения ключа: заменяет старое или добавляет ключ (и секцию), остальные строки остаются
        public void Write(string key, string value, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section, out int sectionEnd);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            File.WriteAllLines(path, lines, Encoding.Default);
        }

        // Несуществующий файл читается как пустой
        private List<string> ReadLines()
        {
            if (!File.Exists(path)) { return new List<string>(); }
            return new List<string>(File.ReadAllLines(path, Encoding.Default));
        }

        // Индекс строки ключа в секции или -1; sectionEnd - место после последней непустой строки секции (-1, если секции нет)
        private int FindKey(List<string> lines, string key, string section, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) { sectionEnd = i + 1; }
                }
                else if (inSection && line.Length > 0)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
