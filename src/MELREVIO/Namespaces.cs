// A namespace that app files import but that holds no types.
namespace MELREVIO.Db.Repositories { }
