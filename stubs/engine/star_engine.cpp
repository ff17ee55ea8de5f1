// Stand-in for the database engine process (star-engine). It holds no data: every process that
// connects loads the data file itself. It marks the instance ready in the database folder with
// its pid and runs until killed. Started with --standby it is not ready until an activate
// request arrives; each pump request it takes is acknowledged by removing the request file.
// Started while another engine holds the database (in standby, say), it waits until that engine
// is ready and exits.
#include <chrono>
#include <filesystem>
#include <fstream>
#include <string>
#include <thread>
#include <signal.h>
#include <unistd.h>

namespace fs = std::filesystem;

static void write_pid(const fs::path& p) {
    std::ofstream f(p.string() + ".tmp");
    f << getpid() << "\n";
    f.close();
    fs::rename(p.string() + ".tmp", p);
}

// The pid in the marker file, when that process is alive.
static bool alive(const fs::path& marker) {
    std::ifstream f(marker);
    int pid = 0;
    if (!(f >> pid) || pid <= 0 || kill(pid, 0) != 0) return false;
    std::ifstream stat("/proc/" + std::to_string(pid) + "/stat");
    std::string line;
    std::getline(stat, line);
    auto close = line.rfind(')');
    return close == std::string::npos || close + 2 >= line.size() || line[close + 2] != 'Z';
}

int main(int argc, char** argv) {
    if (argc < 3) return 2;
    fs::path folder = argv[1];
    std::string name = argv[2];
    bool standby = argc > 3 && std::string(argv[3]) == "--standby";
    auto file = [&](const char* ext) { return folder / (name + ext); };
    if (alive(file(".standby")) || alive(file(".ready"))) {
        while (!alive(file(".ready")))
            std::this_thread::sleep_for(std::chrono::milliseconds(50));
        return 0;
    }
    fs::remove(file(".activate"));
    fs::remove(file(".pump"));
    write_pid(file(standby ? ".standby" : ".ready"));
    for (;;) {
        std::error_code ec;
        if (standby && fs::exists(file(".activate"))) {
            write_pid(file(".ready"));
            fs::remove(file(".standby"), ec);
            fs::remove(file(".activate"), ec);
            standby = false;
        }
        if (fs::exists(file(".pump")))
            fs::remove(file(".pump"), ec);
        std::this_thread::sleep_for(std::chrono::milliseconds(50));
    }
}
