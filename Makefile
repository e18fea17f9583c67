STUB := $(CURDIR)/stubs/libWs2_32.so
export LD_PRELOAD := $(STUB)
export MONO_IOMAP := all

.PHONY: test run

$(STUB): stubs/ws2_32.c
	LD_PRELOAD= gcc -shared -fPIC -Wl,-soname,libWs2_32.so -o $@ $< -ldl

test: $(STUB)
	dotnet test tests/Quarolia.Tests.csproj

run: $(STUB)
	dotnet build src/Quarolia.csproj
	mono src/bin/Debug/net48/Quarolia.exe
