namespace WordMatching
{
    //класс для хранения в LibItem.Tag для расчета значимости слова 
    class WordMatch
    {
        private string word;
        /// <summary>
        /// This is the character position in the title where this search word was found.
        /// </summary>
        private int startIndex; //положение слова искомого текста в тайтле
        private int length; //длина искомого слова
        /// <summary>
        /// This is the word's position within the search text and serves as its ranking weight. The
        /// search code never sets it, so it stays 0.
        /// </summary>
        private int rank; //положение слова тайтла в искомом тексте

        public string GetWord() { return word; }
        public void SetWord(string value) { word = value; }
        public int GetStartIndex() { return startIndex; }
        public void SetStartIndex(int value) { startIndex = value; }
        public int GetLength() { return length; }
        public void SetLength(int value) { length = value; }
        public int GetRank() { return rank; }
        public void SetRank(int value) { rank = value; }
    }
}
