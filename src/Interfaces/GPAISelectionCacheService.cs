namespace ValleVia.Interfaces
{
    /// <summary>
    /// Generic cache for selections keyed by string; Get returns default for a missing key, so
    /// Contains is the way to tell a missing key from a stored default value.
    /// </summary>
    public interface GPAISelectionCacheService
    {
        /// <summary>
        /// Lưu giá trị vào cache
        /// </summary>
        /// <typeparam name="T">Kiểu dữ liệu</typeparam>
        /// <param name="key">Khóa để lưu trữ</param>
        /// <param name="value">Giá trị cần lưu</param>
        void Set<T>(string key, T value);

        /// <summary>
        /// Lấy giá trị từ cache
        /// </summary>
        /// <typeparam name="T">Kiểu dữ liệu</typeparam>
        /// <param name="key">Khóa để tìm kiếm</param>
        /// <returns>Giá trị hoặc default nếu không tìm thấy</returns>
        T? Get<T>(string key);

        /// <summary>
        /// Kiểm tra xem key có tồn tại trong cache không
        /// </summary>
        /// <param name="key">Khóa để kiểm tra</param>
        /// <returns>true nếu tồn tại</returns>
        bool Contains(string key);

        /// <summary>
        /// Xóa giá trị khỏi cache
        /// </summary>
        /// <param name="key">Khóa cần xóa</param>
        void Remove(string key);

        /// <summary>
        /// Xóa tất cả giá trị khỏi cache
        /// </summary>
        void Clear();
        /// <summary>
        /// Overload taking a key, beside the parameterless Clear that empties everything; its
        /// effect is left to the implementation.
        /// </summary>
        void Clear(string key);
    }
}
